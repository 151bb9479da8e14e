/*
 * Holds nullability flags as a byte array; the single-byte constructor wraps its flag in a
 * one-element array, so readers always find an array.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(
      AttributeTargets.Class
    | AttributeTargets.Event
    | AttributeTargets.Field
    | AttributeTargets.GenericParameter
    | AttributeTargets.Parameter
    | AttributeTargets.Property
    | AttributeTargets.ReturnValue,
    AllowMultiple = false,
    Inherited = false)]
sealed class NullableAttribute : Attribute
{
    public readonly byte[] NullableFlags;

    public NullableAttribute(byte flag)
    {
        NullableFlags = new byte[] { flag };
    }

    public NullableAttribute(byte[] flags)
    {
        NullableFlags = flags;
    }
}
