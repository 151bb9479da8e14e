/*
 * An item's name, version and parameter dictionary. The dictionary property is get-only, but its
 * contents can still change; AnalyticContext implements this.
 */
using System.Collections.Generic;

namespace PeldaRia.Analytics.Model
{
    public interface IAnalyticItem
    {
        string Name { get; set; }
        Dictionary<string, object> Parameters { get; }
        string Version { get; set; }

    }
}
