/*
 * Fills the route detail table from its view model. The constructor queries every cell once and
 * registers Set for the table container's loaded event. Set always writes the grades, the climb
 * and the country. The online riders, video quality and rating cells are filled and shown only for
 * video routes. Helpers turn the ISO country code into a flag and a translated name, the rating
 * into five star states and the video resolutions into quality labels.
 */
using NodaTime.Extensions;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using MPCommon.Messages;
using Sydenor.UI.Common;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.Detail;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Units = Sydenor.Backend.Utils.Units;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class RouteTable : DetailContainerScript
    {
        private readonly FlagImage flagImage;
        private readonly Label countryName;
        private readonly Label videoQuality;
        private readonly Label avgGrade;
        private readonly Label onlineUsers;
        private readonly Label climb;
        private readonly VisualElement starsList;
        private readonly Label ratingScore;
        private readonly Label ratingCount;
        private readonly Label maxGrade;
        private readonly VisualElement onlineUsersContainer;
        private readonly VisualElement videoQualityContainer;
        private readonly VisualElement ratingBox;
        private readonly VisualElement avgGradeContainer;
        /// <summary>
        /// Chains to the root-only constructor so that the elements and the Set callback exist
        /// before InitContainer passes the container.
        /// </summary>
        public RouteTable(VisualElement root, DetailPageDataTableContainer<RouteTableViewModel> container) : this(root)
        {
            InitContainer(container);
        }

        public RouteTable(VisualElement root) : base(root)
        {
            RegisterContainerLoaded<DetailPageDataTableContainer<RouteTableViewModel>>(Set);
            // The Country element is queried twice, once for the flag image and once for the label
            // named CountryName.
            flagImage = root.AssertQ("Country").AssertQ<FlagImage>();
            countryName = root.AssertQ("Country").AssertQ<Label>("CountryName");
            videoQualityContainer = root.AssertQ("VideoQuality");
            videoQuality = videoQualityContainer.AssertQ<Label>("Value");

            avgGradeContainer = root.AssertQ("AvgGrade");
            avgGrade = avgGradeContainer.AssertQ<Label>("Value");

            onlineUsersContainer = root.AssertQ("OnlineUsers");
            onlineUsers = onlineUsersContainer.AssertQ<Label>("Count");

            climb = root.AssertQ("Climb").AssertQ<Label>("Value");

            ratingBox = root.AssertQ("Rating");
            starsList = ratingBox.AssertQ("StarsList");
            ratingScore = ratingBox.AssertQ<Label>("Score");
            ratingCount = ratingBox.AssertQ<Label>("Count");

            maxGrade = root.AssertQ("MaxGrade").AssertQ<Label>("Value");
        }

        public void Set(DetailPageDataTableContainer<RouteTableViewModel> container)
        {
            RouteTableViewModel data = container.Data;
            bool isVideoRoute = data.IsVideoRoute;

            this.avgGrade.text = Units.FormatSlope(data.AvgPercent);
            this.maxGrade.text = Units.FormatSlope(data.MaxPercent);
            this.climb.text = Units.FormatClimb(data.AscendedMeters, this.UnitSystem);

            SetCountry(data.CountryCodeIso);

            // Video-only fields are written only for video routes. For other routes their
            // containers are hidden below, so stale values are never visible.
            if (isVideoRoute)
            {
                this.onlineUsers.text = data.OnlineRidersCount.ToString();
                SetQuality(data.IsAr, data.VideoSet);
                SetRating(data.Rating, data.RatingsCount);
            }

            this.ratingBox.SetDisplay(isVideoRoute);
            this.onlineUsersContainer.SetDisplay(isVideoRoute);
            this.videoQualityContainer.SetDisplay(isVideoRoute);
            // When the video rows are hidden, the average grade cell receives the top-item
            // modifier class, and it loses it again for video routes.
            this.avgGradeContainer.EnableInClassList("route-table__item--top", !isVideoRoute);
        }

        private void SetCountry(string countryCode)
        {
            // The code is matched without regard to case, so "de" and "DE" find the same entry.
            // First throws InvalidOperationException when no country matches.
            CountryIso3166 country = CountryIso3166.Countries.First(country => string.Equals(country.TwoLetterCode, countryCode, System.StringComparison.OrdinalIgnoreCase));
            this.flagImage.CountryCode = country.TwoLetterCode;
            this.countryName.text = country.Translate();
        }

        /// <summary>
        /// Needs at least five children in StarsList. For rating 3.5, stars 0 to 2 are full, star 3
        /// is half (3.5 ≥ 3.5 and &lt; 4) and star 4 is empty (3.5 &lt; 4.5). Each star gets
        /// exactly one of the three classes.
        /// </summary>
        private void SetRating(double rating, int count)
        {
            for (int i = 0; i < 5; i++)
            {
                var star = this.starsList[i];
                star.EnableInClassList("star-full", rating >= i + 1);
                star.EnableInClassList("star-half", rating >= i + 0.5 && rating < i + 1);
                star.EnableInClassList("star-empty", rating < i + 0.5);
            }
            // The score is shown to one decimal, for example 4.25 becomes "4.3", and the count is
            // shown as "(12x)".
            this.ratingScore.text = $"{rating:0.0}";
            this.ratingCount.text = $"({count}x)";
        }

        /// <summary>
        /// Builds space-separated labels: an AR route with a best resolution of 2160 shows "AR 4K",
        /// above 1080 up to 1440 shows "2K", and exactly 1080 shows "HD". Below 1080 no resolution
        /// label is added, and a null or empty list adds the translated no-video text.
        /// </summary>
        private void SetQuality(bool isAr, IReadOnlyList<RouteVideoSetData> videoData)
        {
            var qualityList = new List<string>();
            if (isAr)
            {
                qualityList.Add("AR");
            }

            if (videoData != null && videoData.Count > 0)
            {
                var quality = videoData.Max(video => video.Quality);
                {
                    if (quality > 1440)
                    {
                        qualityList.Add("4K");
                    }
                    else if (quality > 1080)
                    {
                        qualityList.Add("2K");
                    }
                    else if (quality == 1080)
                    {
                        qualityList.Add("HD");
                    }
                }
            }
            else
            {
                qualityList.Add(I18n.Get("RouteDetailTableNoVideoLabel"));
            }

            this.videoQuality.text = string.Join(" ", qualityList);
        }
    }
}
