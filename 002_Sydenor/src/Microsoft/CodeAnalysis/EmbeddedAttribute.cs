using System;

namespace Microsoft.CodeAnalysis;

/// <summary>
/// Marker type with no members; its meaning comes from whatever code checks for its presence.
/// </summary>
internal sealed partial class EmbeddedAttribute : Attribute
{
}
