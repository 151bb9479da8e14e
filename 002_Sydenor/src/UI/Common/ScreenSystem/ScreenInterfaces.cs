using System;
using UnityEngine;
using NLog;
using Sydenor.Backend.Logging.Metrics;
using PeldaRia.Analytics;
using PeldaRia.UI.Util;
using Newtonsoft.Json.Linq;

namespace Sydenor.UI.Common.ScreenSystem
{
    public interface IScaling
    {
        Type ScalingType { get; }

        /// <summary>
        /// Default interface members; null means no clamping on that side.
        /// </summary>
        Vector2Int? MinimumReferenceResolution => null;
        Vector2Int? MaximumReferenceResolution => null;
    }

    public interface IScaling<T> : IScaling where T : Scaling
    {
        /// <summary>
        /// Ties ScalingType to the generic argument so implementers cannot give a mismatched type.
        /// </summary>
        Type IScaling.ScalingType => typeof(T);
    }

    public interface IScreen
    {
        // Instance name could be the same for multiple screens
        string name { get; set; }
        Transform transform { get; }
        GameObject gameObject { get; }
        bool Active { get; set; } // InactiveOnPush
        bool KeepActive { get; set; } // DontInactiveOnPop
        bool IsOverlayScreen { get; set; }
        /// <summary>
        /// Null keeps the default sorting order.
        /// </summary>
        int? SortingOverride => null;
    }
}
