/*
 * Holds avatar category types and categories. Both are passed in the constructor and stored as the
 * given sequences, then exposed read-only.
 */
using System.Collections.Generic;
using Sydenor.Backend.Avatar.Model;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public class CategoriesRefreshedMessage
    {
        public IEnumerable<AvatarCategoryTypeData> CategoryTypes { get; }

        public IEnumerable<AvatarCategoryData> Categories { get; }

        public CategoriesRefreshedMessage(IEnumerable<AvatarCategoryTypeData> types, IEnumerable<AvatarCategoryData> categories)
        {
            CategoryTypes = types;
            Categories = categories;
        }
    }
}
