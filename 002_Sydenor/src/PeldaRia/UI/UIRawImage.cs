using UnityEngine;
using PeldaRia.UI.Controller;

namespace PeldaRia.UI
{
    public class UIRawImage : UIRect
    {
    }
}
