/*
 * Stores a single nullability flag byte, which is applied as a default to the declarations inside
 * the attributed type, method, delegate or interface.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(
      AttributeTargets.Class
    | AttributeTargets.Delegate
    | AttributeTargets.Interface
    | AttributeTargets.Method
    | AttributeTargets.Struct,
    AllowMultiple = false,
    Inherited = false)]
sealed class NullableContextAttribute : Attribute
{
    public readonly byte Flag;

    public NullableContextAttribute(byte flag)
    {
        Flag = flag;
    }
}
