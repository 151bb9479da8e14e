/*
 * A BlockEscape flag plus an OnEscape callback, both marked PublicAPI for JetBrains inspections.
 */
using JetBrains.Annotations;

namespace PeldaRia.UI.Events
{
    public interface IEscapeHandler
    {
        [PublicAPI] bool BlockEscape { get; }

        [PublicAPI] void OnEscape();
    }
}
