using System;

namespace PeldaRia.Utils.Attributes
{
    /// <summary>
    /// Marks a member that no code calls directly: what calls it (such as "Unity" for a scene's event)
    /// is named, so it is not taken for unused.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class AccessedThroughAttribute : Attribute
    {
        public AccessedThroughAttribute(string caller)
        {
            Caller = caller;
        }

        public string Caller { get; }
    }
}
