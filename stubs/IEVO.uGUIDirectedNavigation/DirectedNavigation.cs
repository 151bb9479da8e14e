// Stand-in for IEVO's uGUI Directed Navigation: per-direction rules that pick the next selectable (explicit, automatic, or the nearest one in that direction).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace IEVO.UI.uGUIDirectedNavigation
{
    public static class DirectedNavigationType
    {
        public enum Value
        {
            None,
            Automatic,
            Manual,
            Explicit,
            ByCurrentDirection,
            SelectableList,
            RectTransform
        }
    }

    public class DirectedNavigation : MonoBehaviour
    {
        [Serializable]
        public class ExplicitConfig
        {
            public Selectable Selectable;
        }

        [Serializable]
        public class SelectableListConfig
        {
            public Selectable[] SelectableList = Array.Empty<Selectable>();
        }

        [Serializable]
        public class RectTransformConfig
        {
            public RectTransform RectTransform;
        }

        [Serializable]
        public class Config
        {
            public DirectedNavigationType.Value Type = DirectedNavigationType.Value.Automatic;
            public ExplicitConfig Explicit = new ExplicitConfig();
            public SelectableListConfig SelectableList = new SelectableListConfig();
            public RectTransformConfig RectTransform = new RectTransformConfig();
        }

        protected static Selectable[] s_SelectableBuffer = new Selectable[10];
        protected static int s_SelectableBufferCount;

        public Config ConfigLeft = new Config();
        public Config ConfigRight = new Config();
        public Config ConfigUp = new Config();
        public Config ConfigDown = new Config();

        public Selectable FindSelectableLeft() => FindSelectable(ConfigLeft, Vector3.left);
        public Selectable FindSelectableRight() => FindSelectable(ConfigRight, Vector3.right);
        public Selectable FindSelectableUp() => FindSelectable(ConfigUp, Vector3.up);
        public Selectable FindSelectableDown() => FindSelectable(ConfigDown, Vector3.down);

        protected virtual Selectable[] GetAllSelectables(Config config)
        {
            if (config.Type == DirectedNavigationType.Value.SelectableList)
            {
                s_SelectableBufferCount = config.SelectableList.SelectableList.Length;
                return config.SelectableList.SelectableList;
            }
            if (s_SelectableBuffer.Length < Selectable.allSelectableCount)
                s_SelectableBuffer = new Selectable[Selectable.allSelectableCount];
            s_SelectableBufferCount = Selectable.AllSelectablesNoAlloc(s_SelectableBuffer);
            return s_SelectableBuffer;
        }

        private Selectable FindSelectable(Config config, Vector3 direction)
        {
            var self = GetComponent<Selectable>();
            switch (config.Type)
            {
                case DirectedNavigationType.Value.None:
                case DirectedNavigationType.Value.Manual:
                    return null;
                case DirectedNavigationType.Value.Explicit:
                    return config.Explicit.Selectable;
                case DirectedNavigationType.Value.Automatic:
                    return self != null ? self.FindSelectable(transform.rotation * direction) : null;
            }

            // The nearest interactable selectable that lies in the direction, closer and straighter ahead scoring higher.
            var candidates = GetAllSelectables(config);
            var count = Math.Min(s_SelectableBufferCount, candidates.Length);
            var from = transform.position;
            var dir = (transform.rotation * direction).normalized;
            Selectable best = null;
            var bestScore = float.NegativeInfinity;
            for (var i = 0; i < count; i++)
            {
                var candidate = candidates[i];
                if (candidate == null || candidate == self || !candidate.IsInteractable() || !candidate.isActiveAndEnabled) continue;
                var offset = candidate.transform.position - from;
                var dot = Vector3.Dot(dir, offset);
                if (dot <= 0) continue;
                var score = dot / offset.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = candidate;
                }
            }
            return best;
        }
    }
}
