/*
 * Holds a set of named address values, taken from a dictionary copy or built up through the nested
 * builder, and compares them with loose value rules. The builder collects entries and hands a copy
 * to the constructor on Build, so no instance shares its dictionary with a caller. Merge returns a
 * new instance and leaves both inputs unchanged. Equality, MatchAll and the hash all work on
 * key/value pairs, whatever the insertion order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Utils;

namespace Sydenor.Backend.ContentProvider
{
    public sealed class AddressParameters : IEquatable<AddressParameters>, IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>
        /// Private copy of the entries; no member changes it after construction.
        /// </summary>
        private readonly Dictionary<string, object> parameters;
        
        /// <summary>
        /// Creates a new empty instance on every access rather than caching one; it hashes to 0 and
        /// equals any other empty instance.
        /// </summary>
        public static AddressParameters Empty => new();

        /// <summary>
        /// Copies the entries, so later changes to the caller's dictionary do not reach this
        /// instance; the values themselves are not cloned.
        /// </summary>
        public AddressParameters(IDictionary<string, object> parameters)
        {
            this.parameters = new Dictionary<string, object>(parameters);
        }
        
        private AddressParameters()
        {
            parameters = new Dictionary<string, object>();
        }

        public int Count => parameters.Count;

        /// <summary>
        /// Succeeds only when the stored value is exactly a boxed T: a stored int 5 read as long
        /// gives false, and so does a stored string. A missing key also gives false with value set
        /// to default.
        /// </summary>
        public bool TryGetValue<T>(string paramName, out T value) where T : struct
        {
            if (paramName == null)
            {
                throw new ArgumentNullException(nameof(paramName));
            }

            if (parameters.TryGetValue(paramName, out var paramValue))
            {
                if (paramValue is T paramTypeValue)
                {
                    value = paramTypeValue;
                    return true;
                }
                else
                {
                    value = default;
                    return false;
                }
            }
            else
            {
                value = default;
                return false;
            }
        }
        
        /// <summary>
        /// Returns true only for a stored string; a struct stored under the same name gives false,
        /// not its text.
        /// </summary>
        public bool TryGetValue(string paramName, out string value)
        {
            if (parameters.TryGetValue(paramName, out var pVal))
            {
                if (pVal is string sVal)
                {
                    value = sVal;
                    return true;
                }
            }

            value = default;
            return false;
        }

        /// <summary>
        /// Builds a new instance from this one's entries plus other's. A key present in both throws
        /// unless allowKeyValueUpdates is set, in which case other's value wins: {a=1} merged with
        /// {a=2} gives {a=2}.
        /// </summary>
        public AddressParameters Merge(AddressParameters other, bool allowKeyValueUpdates = false)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            var merged = new Dictionary<string, object>(parameters);
            
            other.ForEach(kv =>
            {
                if (parameters.ContainsKey(kv.Key) && !allowKeyValueUpdates)
                {
                    throw new ArgumentException(nameof(other), $"Parameter with name [{kv.Key}] already exists in address parameters");
                }

                merged[kv.Key] = kv.Value;
            });
            
            return new AddressParameters(merged);
        }
        
        /// <summary>
        /// True when every entry of other is present here with an equal value; extra entries here
        /// are ignored, and an empty other always matches. Values of different types still match
        /// when both are primitives or strings with the same text, so a stored "5" matches an int
        /// 5.
        /// </summary>
        public bool MatchAll(AddressParameters other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }
 
            foreach (var kv in other)
            {
                if (!parameters.TryGetValue(kv.Key, out var targetVal)
                    || !kv.Value.Equals(targetVal))
                {
                    // A missing key leaves targetVal null, so the check ends with a mismatch.
                    if (targetVal == null)
                    {
                        return false;
                    }

                    if (((targetVal.GetType().IsPrimitive || targetVal is string)
                         && (kv.Value.GetType().IsPrimitive || kv.Value is string))
                        && targetVal.ToString() == kv.Value.ToString())
                    {
                        continue;
                    }

                    return false;
                }
            }
            
            return true;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => parameters.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// With equal counts, finding each of this instance's keys in other means both key sets are
        /// the same. Values that are not Equals still match on identical text when both are enums
        /// or strings, or both are primitives or strings, so an enum member matches a string of its
        /// name.
        /// </summary>
        public bool Equals(AddressParameters other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }
            
            if (parameters.Count != other.Count)
            {
                return false;
            }
            
            foreach (var kv in parameters)
            {
                if (!other.parameters.TryGetValue(kv.Key, out var targetVal)
                    || !kv.Value.Equals(targetVal))
                {
                    if (targetVal == null)
                    {
                        return false;
                    }

                    if (((targetVal.GetType().IsEnum || targetVal is string)
                         && (kv.Value.GetType().IsEnum || kv.Value is string)
                         && targetVal.ToString() == kv.Value.ToString())
                        || ((targetVal.GetType().IsPrimitive || targetVal is string)
                            && (kv.Value.GetType().IsPrimitive || kv.Value is string)
                            && targetVal.ToString() == kv.Value.ToString()))
                    {
                        continue;
                    }

                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Only an object of exactly this runtime type can be equal; the cast then passes it to the
        /// typed overload.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((AddressParameters) obj);
        }

        /// <summary>
        /// Combines one hash per entry with XOR, so the result does not depend on enumeration
        /// order. Each entry hash is (17 * 31 + key hash) * 31 + value hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 0;
            foreach (var kv in parameters)
            {
                var cHash = 17;
                cHash = unchecked(cHash * 31) + kv.Key.GetHashCode();
                cHash = unchecked(cHash * 31) + kv.Value.GetHashCode();
                hash = hash ^ cHash;
            }
            return hash;
        }

        /// <summary>
        /// Renders entries as key=value joined by '|', e.g. a=1|b=x, in the dictionary's
        /// enumeration order.
        /// </summary>
        public override string ToString()
        {
            if (!parameters.Any())
            {
                return string.Empty;
            }
            else
            {
                return string.Join("|", parameters.Select(kv => $"{kv.Key}={kv.Value}"));
            }
        }

        /// <summary>
        /// Two nulls are equal; a null on one side only gives false, and otherwise the typed Equals
        /// decides.
        /// </summary>
        public static bool operator ==(AddressParameters x, AddressParameters y)
        {
            if (ReferenceEquals(x, null) && ReferenceEquals(y, null))
            {
                return true;
            }
            
            return x?.Equals(y) ?? false;
        }
        
        public static bool operator !=(AddressParameters x, AddressParameters y)
        {
            return !(x == y);
        }
        
        public static AddressParametersBuilder Builder() => new AddressParametersBuilder();
        public static AddressParametersBuilder Builder(AddressParameters initParameters) => new AddressParametersBuilder(initParameters);
        
        /// <summary>
        /// Mutable collector whose methods return the same builder for chaining. The constructor
        /// copies the entries on Build, so changing the builder afterwards does not touch what it
        /// produced.
        /// </summary>
        public class AddressParametersBuilder
        {
            private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

            public AddressParametersBuilder(AddressParameters initParameters = null)
            {
                initParameters?.ForEach(kv => parameters.Add(kv.Key, kv.Value));
            }
            
            /// <summary>
            /// Null key or value throws, and Dictionary.Add throws on a key already present, so the
            /// builder never overwrites an entry.
            /// </summary>
            public AddressParametersBuilder Add(string key, string value)
            {
                if (key == null)
                {
                    throw new ArgumentNullException(nameof(key));
                }
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                parameters.Add(key, value);
                return this;
            }

            public AddressParametersBuilder Add<T>(string key, T value) where T : struct
            {
                if (key == null)
                {
                    throw new ArgumentNullException(nameof(key));
                }
                
                parameters.Add(key, value);
                return this;
            }

            public AddressParametersBuilder Remove(string key)
            {
                if (key == null)
                {
                    throw new ArgumentNullException(nameof(key));
                }
                
                parameters.Remove(key);
                return this;
            }

            /// <summary>
            /// Each key goes through Remove, so absent keys are skipped and a null key in the
            /// sequence throws.
            /// </summary>
            public AddressParametersBuilder RemoveAll(IEnumerable<string> keys)
            {
                if (keys == null)
                {
                    throw new ArgumentNullException(nameof(keys));
                }
                
                keys.ForEach(s => Remove(s));
                
                return this;
            }


            public AddressParameters Build() => new AddressParameters(parameters);
        }
    }
}
