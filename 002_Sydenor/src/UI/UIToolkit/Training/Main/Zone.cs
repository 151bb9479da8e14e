/*
 * Wraps one zone-line template element: the constructor writes the zone name and tints both the
 * name box and the line, and CurrentActive toggles the name's visibility together with a minimum
 * width.
 */
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Main
{
    public class Zone : UitkTemplateScript
    {
        private readonly VisualElement nameBox;
        
        public bool CurrentActive
        {
            get=>nameBox.visible;
            set
            {
                nameBox.visible = value;
                // An active zone is held at least 30 units wide so its name fits, and an inactive
                // one drops the minimum and can shrink.
                Root.style.minWidth = value ? new StyleLength(new Length(30)) : StyleKeyword.None;
            }
        }
        
        public Zone(VisualElement root, string name, Color color) : base(root)
        {
            nameBox = root.AssertQ("Name");
            nameBox.AssertQ<Label>("Label").text = name;
            nameBox.style.unityBackgroundImageTintColor = color;
            
            root.AssertQ("Line").style.backgroundColor = color;

            nameBox.visible = true;
        }
    }
}
