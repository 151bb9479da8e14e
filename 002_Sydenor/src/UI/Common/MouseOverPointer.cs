using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Common
{
    /// <summary>
    /// Shows the given mouse pointer while the pointer is over this object, a hand by default;
    /// the default pointer comes back on exit or when the object goes away.
    /// </summary>
    public class MouseOverPointer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private const string CursorsPath = "Images/Cursors/";

        private MousePointerType pointer = MousePointerType.Hand;
        private bool over;

        public MousePointerType Pointer
        {
            get => pointer;
            set
            {
                pointer = value;
                if (over)
                {
                    Apply(pointer);
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            over = true;
            Apply(pointer);
        }

        public void OnPointerExit(PointerEventData eventData) => Reset();

        private void OnDisable() => Reset();

        private void Reset()
        {
            if (!over)
            {
                return;
            }
            over = false;
            Apply(MousePointerType.Default);
        }

        private static void Apply(MousePointerType type)
        {
            var texture = type == MousePointerType.Default ? null : Resources.Load<Texture2D>(CursorsPath + type.ToString().ToLowerInvariant());
            Cursor.SetCursor(texture, Vector2.zero, CursorMode.Auto);
        }
    }
}
