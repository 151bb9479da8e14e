namespace Microsoft.CodeAnalysis
{
	/// <summary>
	/// Marks compiler-required attributes defined locally within this assembly.
	/// </summary>
	internal sealed partial class EmbeddedAttribute : global::System.Attribute
    {
    }
}
