/*
 * Describes the address of the challenge detail screen and carries a friends-only flag as a text
 * parameter.
 */
using System;
using Sydenor.Backend.ContentProvider;

namespace Sydenor.Backend.GlobalChallenge.Content
{
    public class GlobalChalleneDetailScreenAddress : BaseScreenAddress
    {
        public const string ShowFriendsOnlyParamName = "friends-only";
        
        /// <summary>
        /// The parameterless form sets the flag to false.
        /// </summary>
        public GlobalChalleneDetailScreenAddress() : this(false)
        {
        }
        
        /// <summary>
        /// bool.ToString() yields "True" or "False", and ToLower() turns that into "true" or
        /// "false" before it is stored under "friends-only".
        /// </summary>
        public GlobalChalleneDetailScreenAddress(bool showFriendsOnly)
            : base(
                ScreenType.GlobalChallengeDetailScreen,
                AddressParameters.Builder()
                    .Add(ShowFriendsOnlyParamName, showFriendsOnly.ToString().ToLower())
                    .Build()
                )
        {
        }
    }
}
