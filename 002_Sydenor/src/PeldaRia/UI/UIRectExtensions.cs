using UnityEngine;

namespace PeldaRia.UI
{
    public static class UIRectExtensions
    {
        /// <summary>
        /// UIRect.Create of the type of the variable it is called on, for `field = field.Create(parent)`.
        /// </summary>
        public static T Create<T>(this T _, Transform parent, string name = null) where T : UIRect => UIRect.Create<T>(parent, name);
    }
}
