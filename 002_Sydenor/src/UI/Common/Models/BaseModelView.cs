/*
 * Abstract UI view that shows a user's avatar model built from a UserAvatarSetup. Setup works out
 * the gender, keeps or rebuilds the skeleton instance supplied by the subclass, resets its
 * transform, then loads the avatar through SetupModelAsync. The part and colour methods all go
 * through the ARAvatarSetup component that Setup adds to the model, so they need Setup to have
 * created a model first.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using NLog;
using PeldaRia.AR;
using PeldaRia.Logging;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Models
{
    public abstract class BaseModelView : UIView
    {
        protected IAssetInstanceManager assetInstanceManager;
        protected ARAvatarSetup avatarSetup;
        protected GameObject model;
        protected UserAvatarSetup setup;
        protected string gender;
        protected abstract GameObject GetModelSkeleton(string gender);
        protected abstract Quaternion GetModelRotation();

        /// <summary>
        /// True once Setup has instantiated a skeleton. It stays false if the first Setup call
        /// fails the gender lookup.
        /// </summary>
        public bool Initialized => model != null;

        protected override void Awake()
        {
            base.Awake();
            // The asset manager is resolved from the Caliburn.Micro container here, and every
            // Setup and part call goes through it.
            assetInstanceManager = IoC.Get<IAssetInstanceManager>();
        }

        public virtual async Task Setup(UserAvatarSetup setup, CancellationToken ct = default)
        {
            // The setup field is stored before the gender lookup, so it holds the new setup even
            // when Setup returns early below.
            this.setup = setup;
            string newGender;

            try
            {
                // Any exception from looking up or converting the gender makes Setup return
                // quietly, leaving the existing model and gender as they were.
                newGender = assetInstanceManager.GetSetupGender(setup).ConvertGender();
            }
            catch
            {
                return;
            }

            // The skeleton is rebuilt only when the gender changes. The same gender reuses the
            // existing model and its ARAvatarSetup.
            if (model != null && gender != newGender)
            {
                Destroy(model);
                model = null;
            }

            gender = newGender;

            if (model == null)
            {
                // Instantiated as a child of this view. Setting layer on the next lines changes
                // only the root GameObject, not its children.
                model = Instantiate(GetModelSkeleton(gender), transform);
                avatarSetup = model.AddComponent<ARAvatarSetup>();
                model.layer = Layer;
                avatarSetup.Init(initAnimations: false);
            }

            // The transform is reset on every call, including when the model is reused.
            model.transform.localRotation = GetModelRotation();
            model.transform.localScale = Vector3.one;
            model.transform.localPosition = Vector3.zero;

            // Cancellation is checked only here, so a cancelled call still leaves a built skeleton
            // without its parts loaded.
            if (ct.IsCancellationRequested)
            {
                return;
            }

            await SetupModelAsync(setup, ct);
        }

        public async Task SetupPart(string category, string gender, string partId, Color color, CancellationToken ct = default)
        {
            Task<GameObject> partLoadTask = assetInstanceManager.LoadPartAsync(category, partId, ct);
            // The load task is passed to the avatar setup before it is awaited, so the caller's
            // await finishes when the part has loaded.
            avatarSetup.ScheduleSetupPart(partLoadTask, category, color);
            await partLoadTask;
        }

        public void SetPartColor(string category, Color color)
        {
            // Skips with a warning instead of throwing when Setup has not yet built a model.
            if (avatarSetup == null)
            {
                Log.Warn("Cannot set part color: avatarSetup is null. Category: {category}", category);
                return;
            }

            avatarSetup.SetupPartModelColor(category, color);
        }

        public void SetBodyColoredPartsColor(Color color)
        {
            // Needs a prior successful Setup, because avatarSetup is only assigned there.
            avatarSetup.SetBodyColoredPartsColor(color);
        }

        protected override void OnDestroy()
        {
            if (model != null)
            {
                Destroy(model);
            }

            base.OnDestroy();
        }

        protected virtual async Task SetupModelAsync(UserAvatarSetup setup, CancellationToken ct = default)
        {
            // By default the asset manager applies the whole setup. Subclasses can override this
            // to change how parts are loaded.
            await assetInstanceManager.SetupAvatarAsync(avatarSetup, setup, ct);
        }

        /// <summary>
        /// Layer given to the model root when it is created. Subclasses override it to render on
        /// another layer.
        /// </summary>
        protected virtual int Layer => 5;
        
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
    }
}
