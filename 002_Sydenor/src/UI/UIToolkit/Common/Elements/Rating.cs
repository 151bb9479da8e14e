/*
 * Shows a fractional rating as star classes on the children of the template's StarsList element.
 */
using System.Linq;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements
{
    public class Rating : UitkTemplateScript
    {
        private readonly VisualElement starsList;
        
        public Rating(VisualElement root) : base(root)
        {
            starsList = root.AssertQ("StarsList");
        }
        
        /// <summary>
        /// Each child's classes are cleared, and it then gets one of star-full, star-half or
        /// star-empty. Example with five stars and 3.7: fullStars is 3 and 0.7 ≥ 0.5, so index 3 is
        /// half and index 4 is empty. A rating of 3.4 gives no half star.
        /// </summary>
        public void SetStarsRating(float rating)
        {
            var fullStars = (int)rating;
            var hasHalf = rating - fullStars >= 0.5f;
            var children = starsList.Children().ToList();
            for (int i = 0; i < children.Count; i++)
            {
                children[i].ClearClassList();
                if (i < fullStars)
                    children[i].EnableInClassList("star-full", true);
                else if (hasHalf && i == fullStars)
                    children[i].EnableInClassList("star-half", true);
                else
                    children[i].EnableInClassList("star-empty", true);
            }
        }
    }
}
