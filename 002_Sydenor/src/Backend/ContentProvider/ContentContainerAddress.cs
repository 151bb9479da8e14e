/*
 * Represents a content container location as a list of path components plus named parameters and
 * an absolute or relative type. Every With method that builds an address returns a new one and
 * leaves the original unchanged; WithCacheOmit instead sets a flag on the same instance. Relative
 * addresses are appended through WithRelativePart and matched against longer paths through
 * IsSubAddressOf. Two comparers match addresses while ignoring either all parameters or a chosen
 * set of keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Content;
using PeldaRia.Utils;

namespace Sydenor.Backend.ContentProvider
{
    public class ContentContainerAddress : IAddressable, IEquatable<IAddressable>
    {
        /// <summary>
        /// A single-component address defaults to relative, which is the only kind WithRelativePart
        /// accepts.
        /// </summary>
        public ContentContainerAddress(string component,
            AddressParameters parameters = null,
            AddressType type = AddressType.RelativeAddress)
            : this(new[] { component }, parameters, type)
        {
        }

        /// <summary>
        /// A null list, or any null or empty component, throws ArgumentNullException; an empty list
        /// is accepted. The components are copied into a new list, and null parameters become an
        /// empty set.
        /// </summary>
        private ContentContainerAddress(IEnumerable<string> components,
            AddressParameters parameters,
            AddressType type = AddressType.RelativeAddress)
        {
            if (components == null || components.Any(string.IsNullOrEmpty))
            {
                throw new ArgumentNullException("components");
            }
            Components = new List<string>(components);
            Parameters = parameters ?? AddressParameters.Empty;
            Type = type;
        }

        /// <summary>
        /// Splits the path on '/', trims each part and drops empty ones, so " a//b/ " becomes [a,
        /// b]; a path of only slashes passes the check yet has no components. The result is always
        /// absolute.
        /// </summary>
        public ContentContainerAddress(ContentAddress contentAddress)
        {
            if (string.IsNullOrEmpty(contentAddress.Path))
            {
                throw new ArgumentNullException(nameof(contentAddress.Path));
            }

            Components = contentAddress.Path.Split('/')
                .Select(s => s.Trim())
                .Where(s => !string.IsNullOrEmpty(s))
                .ToList();
            Parameters = contentAddress.Parameters != null
                ? new AddressParameters(contentAddress.Parameters.ToDictionary(kv => kv.Key, kv => (object)kv.Value))
                : AddressParameters.Empty;
            Type = AddressType.AbsoluteAddress;
        }
        
        public string Path => string.Join("/", Components);
        public bool ShouldSkipCache { get; private set; }

        /// <summary>
        /// Changes this very instance and returns it, so every holder of the address sees the flag;
        /// addresses produced by the With methods start with it off.
        /// </summary>
        public IAddressable WithCacheOmit(bool shouldSkipCache = true)
        {
            ShouldSkipCache = shouldSkipCache;
            return this;
        }

        /// <summary>
        /// Matches on components and type only; its hash uses components alone, which agrees with
        /// its Equals.
        /// </summary>
        public static ParameterLessEqualityComparer ParameterLessComparer { get; } =
            new ParameterLessEqualityComparer();

        public class ParameterLessEqualityComparer : IEqualityComparer<IAddressable>
        {
            public virtual bool Equals(IAddressable x, IAddressable y)
            {
                if (x == null && y == null)
                {
                    return true;
                }

                if (x == null || y == null)
                {
                    return false;
                }

                return x.Components.SequenceEqual(y.Components) && x.Type == y.Type;
            }

            public virtual int GetHashCode(IAddressable obj)
            {
                return obj.Components.Aggregate(1, (result, component) => result * 31 + component.GetHashCode());
            }
        }
        
        /// <summary>
        /// Comparer that ignores the five parameter keys listed here, so addresses differing only
        /// in those keys count as equal.
        /// </summary>
        public static CustomParameterEqualityComparer CommonExcludedParametersComparer { get; } =
            new CustomParameterEqualityComparer(
                "sort-settings-sort-key",
                "sort-settings-sort-order",
                "training-plan-block-workout-ids",
                "training-plan-no-progress",
                "workout-from-inactive-training-plan");

        /// <summary>
        /// Strips the excluded keys from both sides through the builder and compares the rest with
        /// AddressParameters equality, so its loose value rules apply. The hash XORs a component
        /// hash with the same per-entry hashes AddressParameters uses, skipping excluded keys.
        /// </summary>
        public class CustomParameterEqualityComparer : IEqualityComparer<IAddressable>
        {
            private readonly HashSet<string> excludedParams;

            public CustomParameterEqualityComparer(params string[] excludedParams)
            {
                this.excludedParams = new HashSet<string>(excludedParams ?? Array.Empty<string>());
            }

            public bool Equals(IAddressable x, IAddressable y)
            {
                if (x == null && y == null)
                {
                    return true;
                }

                if (x == null || y == null)
                {
                    return false;
                }

                if (!x.Components.SequenceEqual(y.Components) || x.Type != y.Type)
                {
                    return false;
                }

                var xs = AddressParameters.Builder(x.Parameters)
                    .RemoveAll(excludedParams)
                    .Build();
                var ys = AddressParameters.Builder(y.Parameters)
                    .RemoveAll(excludedParams)
                    .Build();
                return xs == ys;
            }

            public int GetHashCode(IAddressable obj)
            {
                var hash = obj.Components.Aggregate(1, (result, component) => result * 31 + component.GetHashCode());

                foreach (var kv in obj.Parameters)
                {
                    if (excludedParams.Contains(kv.Key))
                    {
                        continue;
                    }

                    var cHash = 17;
                    cHash = unchecked(cHash * 31) + kv.Key.GetHashCode();
                    cHash = unchecked(cHash * 31) + kv.Value.GetHashCode();
                    hash = hash ^ cHash;
                }

                return hash;
            }
        }

        /// <summary>
        /// Appends to a copy, keeping parameters and type: a/b plus (c, d) gives a/b/c/d.
        /// </summary>
        public IAddressable WithComponent(params string[] components)
        {
            if (components == null || components.Any(string.IsNullOrEmpty))
            {
                throw new ArgumentNullException(nameof(components));
            }
            return new ContentContainerAddress(Components.Concat(components), Parameters, Type);
        }

        /// <summary>
        /// The result keeps this address's type. Parameters merge without overwrites, so a key on
        /// both sides throws from Merge.
        /// </summary>
        public IAddressable WithRelativePart(IAddressable address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (address.Type == AddressType.AbsoluteAddress)
            {
                throw new ArgumentException("Cannot compose root address with relative address!", nameof(address));
            }
            
            return new ContentContainerAddress(Components.Concat(address.Components), Parameters.Merge(address.Parameters), Type);
        }

        /// <summary>
        /// An absolute address counts only when it equals the given one, with or without
        /// parameters. A relative address must match the tail of the given path from the first
        /// occurrence of its own first component: c/d against a/c/d finds c at index 1, 3 - 1 = 2
        /// components remain, and [c, d] matches. With includeParameters, every parameter of the
        /// given address must also be present here.
        /// </summary>
        public bool IsSubAddressOf(IAddressable address, bool includeParameters = false)
        {
            if (address == null) 
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (Type == AddressType.AbsoluteAddress)
            {
                if (!includeParameters)
                {
                    return ParameterLessComparer.Equals(this, address);
                }
                
                return Equals(address);
            }
            
            if (includeParameters && !Parameters.MatchAll(address.Parameters))
            {
                return false;
            }
            
            var needToMatchFirstComponent = Components.First();

            // Only the first occurrence is tried, so c/d against a/c/x/c/d gives 5 - 1 = 4
            // remaining components and false.
            var firstComponentIndex = address.Components.IndexOf(needToMatchFirstComponent);

            if (firstComponentIndex == -1)
            {
                return false;
            }

            if (address.Components.Count - firstComponentIndex != Components.Count)
            {
                return false;
            }
            
            var addressPath = address.Components.Skip(firstComponentIndex).ToList();
            return Components.SequenceEqual(addressPath);
        }

        /// <summary>
        /// True for an absolute address of any depth whose first component equals the screen's;
        /// relative addresses always give false.
        /// </summary>
        public bool IsOfScreen(IScreenAddress address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }
            
            if (Type != AddressType.AbsoluteAddress)
            {
                return false;
            }

            var addressFirstComponent = address.Components.First();
            var thisFirstComponent = Components.First();
            return addressFirstComponent == thisFirstComponent;
        }
        
        /// <summary>
        /// Unlike IsOfScreen, a deeper address under the same screen gives false here.
        /// </summary>
        public bool IsScreen(IScreenAddress address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }
            
            if (Type != AddressType.AbsoluteAddress)
            {
                return false;
            }

            // Only an address with a single component can be the screen itself.
            if (Components.Count != 1)
            {
                return false;
            }

            var addressFirstComponent = address.Components.First();
            var thisFirstComponent = Components.First();
            return addressFirstComponent == thisFirstComponent;
        }

        /// <summary>
        /// Merges with overwrites allowed, so given values replace existing ones and new keys are
        /// added; a null argument throws from Merge.
        /// </summary>
        public IAddressable WithUpdatedParameters(AddressParameters parameters)
        {
            return new ContentContainerAddress(Components, Parameters.Merge(parameters, true), Type);
        }

        public IAddressable WithUpdatedParameter(string key, string value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return new ContentContainerAddress(Components, Parameters.Merge(
                AddressParameters
                    .Builder()
                    .Add(key, value)
                    .Build(), true), Type);
        }

        public IAddressable WithUpdatedParameter<T>(string key, T value) where T : struct
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            return new ContentContainerAddress(Components, Parameters.Merge(
                AddressParameters
                    .Builder()
                    .Add(key, value)
                    .Build(), true), Type);
        }

        /// <summary>
        /// A key that is not present gives an equal copy; a null key throws from the builder.
        /// </summary>
        public IAddressable WithoutParameter(string key)
        {
            var newParams = AddressParameters.Builder(Parameters)
                .Remove(key)
                .Build();
            return new ContentContainerAddress(Components, newParams, Type);
        }
        
        /// <summary>
        /// Throws ArgumentException both when the key is missing and when its value is not a boxed
        /// T, since TryGetValue reports both as false.
        /// </summary>
        public T GetParameter<T>(string paramId) where T : struct
        {
           if (!Parameters.TryGetValue(paramId, out T paramValue))
               throw new ArgumentException(nameof(Parameters), $"Parameter not found in address [Param: '{paramId}', Addr: {this}].");
           
           return paramValue;
        }
        
        public string GetParameter(string paramId)
        {
           if (!Parameters.TryGetValue(paramId, out var paramValue))
               throw new ArgumentException(nameof(Parameters), $"Parameter not found in address [Param: '{paramId}', Addr: {this}].");
           
           return paramValue;
        }

        public bool TryGetParameter<T>(string paramId, out T value) where T : struct
        {
            return Parameters.TryGetValue(paramId, out value);
        }
        
        public bool TryGetParameter(string paramId, out string value)
        {
            return Parameters.TryGetValue(paramId, out value);
        }

        public AddressType Type { get; }
        public AddressParameters Parameters { get; }
        public IReadOnlyList<string> Components { get; }

        /// <summary>
        /// Equal when the type, the parameters (under AddressParameters' loose value rules) and the
        /// ordered components all match; ShouldSkipCache is not compared.
        /// </summary>
        public bool Equals(IAddressable other)
        {
            if (other == null)
            {
                return false;
            }

            return Type == other.Type
                   && Parameters.Equals(other.Parameters)
                   && Components.SequenceEqual(other.Components);
        }

        /// <summary>
        /// Requires the same runtime type, so two subclasses with identical content are unequal
        /// here, although the IAddressable overload accepts them.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ContentContainerAddress) obj);
        }

        /// <summary>
        /// Combines the type, the parameter hash and a 31-based component hash, leaving out
        /// ShouldSkipCache as Equals does.
        /// </summary>
        public override int GetHashCode()
        {
            var pHash = Components.Aggregate(1, (result, component) => result * 31 + component.GetHashCode());
            return HashCode.Combine((int)Type, Parameters.GetHashCode(), pHash);
        }

        public override string ToString()
        {
            return $"{Path} ({Type}) Params: [{Parameters}]";
        }

        /// <summary>
        /// A null left side gives false unless both are null; otherwise the IAddressable Equals
        /// decides, skipping the runtime type check of Equals(object).
        /// </summary>
        public static bool operator ==(ContentContainerAddress x, ContentContainerAddress y)
        {
            if (ReferenceEquals(x, null) && ReferenceEquals(y, null))
            {
                return true;
            }
            
            return x?.Equals(y) ?? false;
        }
        
        public static bool operator !=(ContentContainerAddress x, ContentContainerAddress y)
        {
            return !(x == y);
        }
    }
}
