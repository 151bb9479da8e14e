using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Training.RidersList
{
    public class RidersViewController : ViewController
    {
        /// <summary>
        /// Holds no state of its own; everything comes from ViewController.
        /// </summary>
        public RidersViewController()
        {
        }
    }
}
