/*
 * Declares the two attributes that record nullable reference annotations. NullableAttribute keeps
 * a flag byte per type position, and NullableContextAttribute keeps one default flag for a whole
 * scope. Both are internal, sealed, single-use and not inherited.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsageAttribute(
        AttributeTargets.Class |
        AttributeTargets.Event |
        AttributeTargets.Field |
        AttributeTargets.GenericParameter |
        AttributeTargets.Parameter |
        AttributeTargets.Property |
        AttributeTargets.ReturnValue,
        AllowMultiple = false,
        Inherited = false)
    ]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Wraps the single byte in a one-element array, so readers see NullableFlags in the same
        /// shape from either constructor.
        /// </summary>
        public NullableAttribute(byte value) => NullableFlags = new[] { value };

        public NullableAttribute(byte[] value) => NullableFlags = value;
    }
    
    [AttributeUsageAttribute(
        AttributeTargets.Class |
        AttributeTargets.Delegate |
        AttributeTargets.Interface |
        AttributeTargets.Method |
        AttributeTargets.Struct,
        AllowMultiple = false,
        Inherited = false)
    ]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte value) => Flag = value;
    }
}
