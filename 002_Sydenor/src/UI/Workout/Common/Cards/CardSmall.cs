/*
 * Fixes the small card at 364 by 176 units when it is initialized, on top of the shared card
 * setup.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.Cards
{
    public class CardSmall : CardBase
    {
        public const float DefaultCardWidth = 364f;
        public const float DefaultCardHeight = 176f;

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(DefaultCardWidth, DefaultCardHeight);
        }
    }
}
