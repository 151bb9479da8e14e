/*
 * Base view that shows a route's elevation profile as a texture, drawn by CreateProfileTexture,
 * inside a raw image. Set stores the geometry plus either user progress or workout segments, then
 * requests layout. LayoutChildren sizes the image and decides whether the texture for the current
 * size must be drawn, and GenerateTexture draws it and shows it. Subclasses own the textures and
 * the line thickness through GetTexture and LineThickness.
 */
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Route.Tiles.Utils;

using System.Collections.Generic;
using System.Threading;

using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Workout.Model;

using PeldaRia.UI;

using UnityEngine;

using static Sydenor.UI.Route.Tiles.Utils.TileRouteProfileGenerator;

namespace Sydenor.UI.Route.Tiles.Widgets
{
    public abstract class RouteProfileView : UIView
    {
        protected UIRawImage image;

        protected List<RouteGeometryPointData> geometry;
        protected float userProgress;

        /// <summary>
        /// Texture currently being drawn; LayoutChildren sets it, and GenerateTexture clears it
        /// once the image has taken the texture.
        /// </summary>
        protected Texture2D generatingTexture;
        /// <summary>
        /// Replaced on each new generation; the old source is cancelled so an earlier run won't
        /// assign its texture.
        /// </summary>
        private CancellationTokenSource generatorCancellation;
        protected int ascendedMeters;

        protected abstract int LineThickness { get; }

        protected abstract Texture2D GetTexture();

        private IReadOnlyList<WorkoutSegment> workoutSegments;
        private float ftp, weight;

        protected override void Initialize()
        {
            base.Initialize();

            image = UIRect.Create<UIRawImage>(transform, nameof(image));
            image.Active = false;
        }

        /// <summary>
        /// Destroys a texture whose drawing never reached the image.
        /// </summary>
        protected override void OnDestroy()
        {
            if (generatingTexture != null)
            {
                Destroy(generatingTexture);
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Progress mode. Null geometry only hides the image and returns, storing nothing and
        /// requesting no layout. Workout segments, ftp and weight from an earlier call of the other
        /// overload stay set, so such a view keeps the workout colors.
        /// </summary>
        public void Set(List<RouteGeometryPointData> geometry, float userProgress, int ascendedMeters)
        {
            image.Active = false;
            // Clearing the texture makes the next layout redraw, because LayoutChildren skips
            // drawing only while the image already shows GetTexture().
            image.Texture = null;
            if (geometry is null)
            {
                return;
            }

            this.geometry = geometry;
            this.ascendedMeters = ascendedMeters;
            this.userProgress = userProgress;

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Workout mode: progress is reset to 0, and the segments, ftp (default 150) and weight
        /// (default 80) go to the workout color provider.
        /// </summary>
        public void Set(List<RouteGeometryPointData> geometry, int ascendedMeters, IReadOnlyList<WorkoutSegment> segments, float ftp = 150f, float weight = 80f)
        {
            image.Active = false;
            image.Texture = null;
            if (geometry is null)
            {
                return;
            }

            this.geometry = geometry;
            this.ascendedMeters = ascendedMeters;
            this.userProgress = 0f;

            this.workoutSegments = segments;
            this.ftp = ftp;
            this.weight = weight;

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            image.Width = Width;
            image.Height = Height;

            if (geometry == null || geometry.Count == 0)
            {
                image.Active = false;
                return;
            }

            image.Active = true;

            // The image already shows the texture for this size, so there is nothing to draw.
            if (image.Texture == GetTexture())
            {
                image.Active = true;
                return;
            }

            // Drawing for this texture is already pending, so the image stays hidden instead of
            // starting a second run.
            if (generatingTexture == GetTexture())
            {
                image.Active = false;
                return;
            }

            generatorCancellation?.Cancel();
            generatorCancellation = new();

            generatingTexture = GetTexture();
            image.Active = false;

            GenerateTexture(generatorCancellation.Token);
        }

        /// <summary>
        /// Without segments, DefaultColorProvider gets yellow, indigo and the user progress; with
        /// segments, WorkoutColorProvider gets the segments, ftp and weight. The texture is drawn
        /// synchronously and then assigned only if the token wasn't cancelled and the image still
        /// exists.
        /// </summary>
        public virtual void GenerateTexture(CancellationToken ct)
        {
            IColorProvider colorProvider;

            if (workoutSegments == null)
            {
                colorProvider = new DefaultColorProvider(Colors.Design3.NonContextual.JonquilYellow.Default, Colors.Design3.NonContextual.ElectricIndigo.Default, userProgress);
            }
            else
            {
                colorProvider = new WorkoutColorProvider(workoutSegments, ftp, weight);
            }
            CreateProfileTexture(generatingTexture, LineThickness, geometry, ascendedMeters, colorProvider);

            if (ct.IsCancellationRequested || image == null)
            {
                return;
            }

            image.Texture = generatingTexture;
            generatingTexture = null;

            image.Active = true;
        }
    }
}
