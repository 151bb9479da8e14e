using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Training.RidersList
{
    public class RidersViewController : BaseViewController
    {
        /// <summary>
        /// Holds no state of its own; everything comes from BaseViewController.
        /// </summary>
        public RidersViewController()
        {
        }
    }
}
