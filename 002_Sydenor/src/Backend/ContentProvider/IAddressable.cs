using System;
using System.Collections.Generic;

namespace Sydenor.Backend.ContentProvider
{
    /// <summary>
    /// Data and api address representation.
    /// </summary>
    public interface IAddressable : IEquatable<IAddressable>
    {
        /// <summary>
        /// Type of the address. Only relative and absolute addresses are allowed.
        /// </summary>
        AddressType Type { get; }
        
        /// <summary>
        /// Components of the address.
        /// </summary>
        IReadOnlyList<string> Components { get; }
        
        /// <summary>
        /// Parameters.
        /// </summary>
        AddressParameters Parameters { get; }
        
        /// <summary>
        /// Combined path string. It is usually used as a fallback key in aggregations.
        /// </summary>
        string Path { get; }
        
        /// <summary>
        /// Should the data behind the address be cached.
        /// </summary>
        bool ShouldSkipCache { get; }

        /// <summary>
        /// Create the address with added omit cache
        /// </summary>
        /// <param name="shouldSkipCache"></param>
        IAddressable WithCacheOmit(bool shouldSkipCache = true);

        /// <summary>
        /// Creates new address with the provided components.
        /// </summary>
        /// <param name="components"></param>
        IAddressable WithComponent(params string[] components);

        /// <summary>
        /// Creates new address from the current address and address provided as a parameter.
        /// </summary>
        /// <param name="address">Address to be appended to the current address.</param>
        /// <returns>New address representing this and the address provided as a parameter.</returns>
        IAddressable WithRelativePart(IAddressable address);

        /// <summary>
        /// Test to see if the address is an extended sub address of the provided operation.
        /// </summary>
        /// <param name="address">Address to be tested if its part of this instance.</param>
        bool IsSubAddressOf(IAddressable address, bool includeParameters = false);

        /// <summary>
        /// Test to see if the address represents the screen type and identifier.
        /// </summary>
        /// <param name="address">Screen address to be tested alignment.</param>
        bool IsOfScreen(IScreenAddress address);

        /// <summary>
        /// Test if the address is exactly the same as the screen address. This test will fail if any parameter that is not part of the
        /// screen address is present or any is missing.
        /// </summary>
        /// <param name="address">Address to be tested for identity.</param>
        bool IsScreen(IScreenAddress address);

        /// <summary>
        /// Gets parameter value with the provided key.
        /// </summary>
        /// <param name="key">Key to identify the parameter.</param>
        /// <typeparam name="T">Generic type of the parameter.</typeparam>
        /// <returns>Value of parameter with the specified key.</returns>
        T GetParameter<T>(string key) where T: struct;

        /// <summary>
        /// Returns true if parameter with the specified key is present.
        /// </summary>
        /// <param name="key">Key to be tested.</param>
        /// <param name="value">Parameter value.</param>
        /// <typeparam name="T">Generic type of the parameter.</typeparam>
        bool TryGetParameter<T>(string key, out T value) where T: struct;

        /// <summary>
        /// Gets parameter value with the provided key.
        /// </summary>
        /// <param name="key">Key to identify the parameter.</param>
        /// <returns>Parameter with the specified key.</returns>
        string GetParameter(string key);
        
        /// <summary>
        /// Returns true if parameter with the specified key is present.
        /// </summary>
        /// <param name="key">Key to be tested.</param>
        /// <param name="value">Parameter value.</param>
        bool TryGetParameter(string key, out string value);

        /// <summary>
        /// Creates new address that contains the provided parameters. Parameters that already exist are replaced by the new value.
        /// Do not provide parameter with the old value.
        /// Address is immutable no instance is changed.
        ///
        /// Example:
        /// <code>
        /// IAddress newAddress = oldAddress.WithUpdatedParameters(new AddressParameters() { { "id", 12 }, { "sort", "asc" } });
        /// </code>
        /// </summary>
        /// <param name="parameters">Parameters to be used in the new address instance. Existing will be replaced by these.</param>
        /// <returns>New instance of the address with the applied parameters.</returns>
        IAddressable WithUpdatedParameters(AddressParameters parameters);

        /// <summary>
        /// Adds new or overrides existing parameter. Double values are converted to string swap API parameters format.
        /// Address is immutable no instance is changed.
        ///
        /// Example:
        /// <code>
        /// IAddress newAddress = oldAddress.WithUpdatedParameter(key, 25.6d);
        /// </code>
        /// </summary>
        /// <param name="key">Key of the parameter.</param>
        /// <param name="value">Parameter value.</param>
        /// <returns>New instance of the address with the applied parameters.</returns>
        IAddressable WithUpdatedParameter(string key, string value);

        /// <summary>
        /// Adds new or overrides existing parameter. Double values are converted to string swap API parameters format.
        /// Address is immutable no instance is changed.
        ///
        /// Example:
        /// <code>
        /// IAddress newAddress = oldAddress.WithUpdatedParameter(key, 25.6d);
        /// </code>
        /// </summary>
        /// <param name="key">Key of the parameter.</param>
        /// <param name="value">Parameter value.</param>
        /// <typeparam name="T">Generic type of the parameter.</typeparam>
        /// <returns>New instance of the address with the applied parameters.</returns>
        IAddressable WithUpdatedParameter<T>(string key, T value) where T: struct;

        /// <summary>
        /// Creates new address with removed parameter by the specified key.
        /// Address is immutable no instance is changed.
        /// </summary>
        /// <param name="key">Key of the parameter to be removed.</param>
        /// <returns>New instance of the address with removed parameter.</returns>
        IAddressable WithoutParameter(string key);
    }
}
