using System.Collections.Generic;
using Sydenor.Backend.Route.Detail;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.ActivitySummary.Rating
{
    /// <summary>
    /// Asks for a star rating of the route just ridden and lets the rider mark it as a favourite;
    /// the companion app can rate through it too.
    /// </summary>
    public class RatingScreen : UitkScreen
    {
        private const int StarCount = 5;
        private const string ActiveClass = "active";

        public override string AnalyticName => "activity-summary/rating";

        private RatingScreenController controller;
        private readonly List<Button> stars = new();
        private Button favouriteButton;

        protected override UitkScreenController CreateController() =>
            controller = gameObject.AddComponent<RatingScreenController>();

        protected override void LoadViews()
        {
            base.LoadViews();
            stars.Clear();
            for (int i = 1; i <= StarCount; i++)
            {
                int rating = i;
                var star = root.AssertQ<Button>("Star" + i);
                star.Clicked(() => Rate(rating));
                stars.Add(star);
            }

            favouriteButton = root.AssertQ<Button>("FavouriteButton");
            favouriteButton.Clicked(() => controller.FavouritesOnClick().AsyncCall());
            root.AssertQ<Button>("CloseButton").Clicked(controller.Close);
        }

        public void Set(RouteDetail route)
        {
            controller.Set(route);
            UpdateFavouriteButton(route.IsFavourite);
        }

        public void UpdateFavouriteButton(bool isFavourite) => favouriteButton?.EnableInClassList(ActiveClass, isFavourite);

        public void SendRatingFromCompApp(int rating) => Rate(rating);

        /// <summary>
        /// Lights the stars up to the rating and hands it on; ratings outside 1..5 are ignored.
        /// </summary>
        private void Rate(int rating)
        {
            if (rating < 1 || rating > StarCount)
            {
                return;
            }

            for (int i = 0; i < stars.Count; i++)
            {
                stars[i].EnableInClassList(ActiveClass, i < rating);
            }

            controller.SendRating(rating);
        }

        public override void OnEscape() => controller.Close();
    }
}
