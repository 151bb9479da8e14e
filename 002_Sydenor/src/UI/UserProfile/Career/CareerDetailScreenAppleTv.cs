/*
 * A desktop career detail screen whose more-info navigation node is null.
 */
using JetBrains.Annotations;
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.UserProfile.Career
{
    public class CareerDetailScreenAppleTv : CareerDetailScreenDesktop
    {
        [CanBeNull]
        protected override Node GetMoreInfoNode() => null;
    }
}
