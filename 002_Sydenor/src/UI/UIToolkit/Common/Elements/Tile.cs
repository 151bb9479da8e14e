/*
 * Fills a card template either for a route or for a workout. For a route it sets the title, a
 * remote thumbnail, distance, climb and time attributes, quality, AR and Strava tags, an optional
 * branding logo and a generated elevation profile texture. For a workout it sets the title, places
 * a generated power chart in the image area, and adds a duration attribute and the workout's own
 * tags. Attribute and tag rows are cloned from the two templates passed to the constructor. Both
 * lists are cleared only in the constructor, so calling Set again on the same tile adds to the
 * rows from earlier calls.
 */
using System.Linq;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles.Utils;
using Sydenor.UI.Route.Tiles.Utils;

namespace Sydenor.UI.UIToolkit.Common.Elements
{
    using global::PeldaRia.Utils;
    using global::PeldaRia.UI;
    using System.Collections.Generic;
    using UnityEngine;
    using UIToolkit.Common.Elements.CachedImage;
    using UIToolkit.Common.Elements.Utils;
    using UnityEngine.UIElements;
    using Workout.Chart;

    public class Tile : UitkTemplateScript
    {
        private readonly VisualTreeAsset attributeTemplate;
        private readonly VisualTreeAsset tagTemplate;

        /// <summary>
        /// Textures are generated at this fixed pixel width, whatever size the tile gets in layout.
        /// </summary>
        private const int TileWidth = 408;
        private const int ProfileHeight = 50;
        private const int WorkoutProfileHeight = 168;

        private readonly Label titleLabel;
        private readonly VisualElement routeProfile;
        private readonly VisualElement attributes;
        private readonly RemoteImage image;
        private readonly VisualElement tagList;
        private readonly VisualElement brandingLogo;

        public Tile(VisualElement root, VisualTreeAsset attributeTemplate, VisualTreeAsset tagTemplate) : base(root)
        {
            this.attributeTemplate = attributeTemplate;
            this.tagTemplate = tagTemplate;

            titleLabel = root.AssertQ<Label>("TitleLabel");
            routeProfile = root.AssertQ("RouteProfile");
            image = root.AssertQ<RemoteImage>("Image");
            brandingLogo = root.AssertQ("BrandingLogo");

            attributes = root.AssertQ("Attributes");
            ClearAttributes();

            tagList = root.AssertQ("TagList");
            ClearTags();
        }

        public void Set(RouteOverview route, bool ignoreUserRouteCompletion = false)
        {
            titleLabel.text = route.Name.ToUpper();

            image.Url = route.Thumbnails.Large.ToString();

            // Parameters
            AddAttribute(new Distance(route.DistanceMeters).GetFormattedValue(), "Images/Design3/Tiles/icon-distance");
            AddAttribute(new Climb(route.AscendedMeters).GetFormattedValue(), "Images/Design3/Tiles/icon-elevation");
            AddAttribute(new EstimatedTime(route.EstimatedTime.TotalSeconds).GetFormattedValue(), "Images/Design3/Tiles/icon-eta");

            // At most one quality tag is added, and it comes before the AR and Strava tags, so
            // tags appear in that order.
            var quality = GetVideoQualityString(route);
            if (quality != null)
                AddTag(text: quality);
            if (route.IsAr)
                AddTag(text: "AR");
            if (route.StravaSegmentsCount > 0) 
                AddTag(iconPath: "Images/Design3/Tiles/icon-tag-strava", color: Colors.Strava);

            // Only the first tag that TileUtils treats as branding is used; when Tags is null, or
            // no logo is found, the logo element keeps its current background.
            var brandingTag = route.Tags?.FirstOrDefault(TileUtils.IsBrandingTag);
            var brandingLogo = TileUtils.TryGetBrandingLogo(brandingTag);
            if (brandingLogo != null)
                this.brandingLogo.style.backgroundImage = brandingLogo;

            // Progress is forced to 0 when ignoreUserRouteCompletion is set, so the profile is
            // drawn with no user progress.
            routeProfile.style.backgroundImage = 
                CreateRouteProfileTexture(
                    route.SimplifiedGeometryPoints.ToList(), 
                    route.AscendedMeters,
                    ignoreUserRouteCompletion 
                        ? 0 
                        : route.UserProgress);
            
            routeProfile.SetDisplay(true);
        }

        public void Set(WorkoutOverview workout, float ftp, float userWeight)
        {
            titleLabel.text = workout.Name.ToUpper();

            // The workout chart reuses the thumbnail element: it is moved down 120 and given the
            // same height as WorkoutProfileHeight, the height the chart texture is generated at.
            image.style.top = 120;
            image.style.height = 168;
            image.style.backgroundImage = CreateWorkoutTexture(workout, ftp, userWeight);

            AddAttribute(new Duration(workout.Duration).GetFormattedValue(), "Images/Design3/Tiles/icon-duration");

            // Tags
            foreach (var tag in workout.Tags)
            {
                AddTag(tag.Name, textColor: tag.TextColor);
            }
        }

        private Texture2D CreateRouteProfileTexture(IReadOnlyList<RouteGeometryPointData> geometry, int ascendedMeters, float progress)
        {
            // The color provider gets the two design colours together with the progress value.
            var texture = new Texture2D(TileWidth, ProfileHeight);
            var colorProvider = new TileRouteProfileGenerator.
                DefaultColorProvider(
                    Colors.Design3.NonContextual.JonquilYellow.Default, 
                    Colors.Design3.NonContextual.ElectricIndigo.Default, 
                    progress);
                    
            TileRouteProfileGenerator.CreateProfileTexture(
                texture: texture, 
                boarderWidth: 4, 
                points: geometry,
                ascended: ascendedMeters,
                colorProvider: colorProvider);

            return texture;
        }

        public Texture2D CreateWorkoutTexture(WorkoutOverview workout, float ftp, float userWeight)
        {
            // The plot is created with no parent and is used here only to render its texture.
            var graph = UIRect.Create<WorkoutPlot>(null);
            graph.Generate(
                    intervals: workout.Intervals, 
                    width: TileWidth, 
                    height: WorkoutProfileHeight, 
                    ftp: ftp, 
                    userWeight: userWeight, 
                    power_max: 102, 
                    xp_diviation: 0);

            // The as cast yields null if the plot's texture is not a Texture2D.
            return graph.Texture as Texture2D;
        }

        private void AddAttribute(string value, string iconPath)
        {
            // Each attribute is a fresh clone of the template with a 20 px right margin, appended
            // after the existing ones.
            var attrContainer = attributeTemplate.CloneTree();
            attrContainer.style.marginRight = 20;

            var attrValueLabel = attrContainer.AssertQ<Label>("Value");
            attrValueLabel.text = value;

            var icon = attrContainer.AssertQ("Icon");
            icon.style.backgroundImage = Resources.Load<Texture2D>(iconPath);

            attributes.Add(attrContainer);
        }

        private void AddTag(string text = null, string iconPath = null, Color? color = null, Color? textColor = null)
        {
            var tagContainer = tagTemplate.CloneTree();
            tagContainer.style.marginLeft = 4;

            // Text and icon are independent. Text alone adds the text-only class, an icon alone
            // adds icon-only, and both together add neither class. Text is always shown
            // upper-case.
            var tag = tagContainer.AssertQ("Tag");
            if (!string.IsNullOrEmpty(text))
            {
                var label = tag.AssertQ<Label>("Label");
                label.text = text.ToUpper();
                if(textColor != null)
                    label.style.color = textColor.Value;
                if (string.IsNullOrEmpty(iconPath))
                    tag.AddToClassList("text-only");
            }

            if (!string.IsNullOrEmpty(iconPath))
            {
                var icon = tag.AssertQ("Icon");
                icon.style.backgroundImage = Resources.Load<Texture2D>(iconPath);
                if (string.IsNullOrEmpty(text))
                    tag.AddToClassList("icon-only");
            }

            if (color != null)
                tag.style.backgroundColor = color.Value;

            tagList.Add(tagContainer);
        }

        private void ClearAttributes()
        {
            attributes.Clear();
        }

        private void ClearTags()
        {
            tagList.Clear();
        }

        /// <summary>
        /// Checks the flags in the order 4k, 2k, hd and returns the first match, so a route flagged
        /// with both hd and 4k reports 4K; with none of them there is no quality tag.
        /// </summary>
        public static string GetVideoQualityString(RouteOverview route)
        {
            if (route.Flags.Contains("4k"))
                return "4K";

            if (route.Flags.Contains("2k"))
                return "2K";

            if (route.Flags.Contains("hd"))
                return "HD";

            return null;
        }
    }
}
