/*
 * Builds a cache key from a content address out of three parts: the path, the parameters turned
 * into strings, and a force-load flag. Key identifies the entry, while SerializationData stores
 * the same parts so that Init can rebuild the key later. Both join parts with ~ and write
 * parameters as name=value pairs separated by |.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Cache.Model;

namespace Sydenor.Backend.ContentProvider.Cache
{
    public sealed class ContentAddressCacheKey : BaseSydenorCacheKey
    {
        private const string ParametersSeparator = "|";
        private const string CacheKeySeparator = "~";
        
        // for serialization
        public ContentAddressCacheKey()
        {
        }
        
        public ContentAddressCacheKey(IAddressable address, bool forceLoad = false)
        {
            Path = address.Path;
            // Values are stored as their ToString text, so the key does not keep the original
            // parameter types.
            Parameters = address.Parameters.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToString());
            ForceLoad = forceLoad;
            
            // main cache key and serialization data
            Key = Path + CacheKeySeparator + string.Join(ParametersSeparator, Parameters.Select(kvp => kvp.Key + '=' + kvp.Value)) +
                  (forceLoad ? CacheKeySeparator + "force" : string.Empty);
            
            // Always has three parts, the last being the bool text. Path home with id=5 and no
            // force gives home~id=5~False, while Key is home~id=5.
            SerializationData = string.Join(CacheKeySeparator, Path, 
                string.Join(ParametersSeparator, Parameters.Select(kvp => kvp.Key + '=' + kvp.Value)), forceLoad);
        }
        
        public string Path { get; private set; }
        public Dictionary<string, string> Parameters { get; private set; }
        public bool ForceLoad { get; private set; }

        public override string Key { get; protected set; }
        
        public override void Init(string serializationData)
        {
            base.Init(serializationData);
            
            var partials = serializationData.Split(CacheKeySeparator);
            // A path or parameter value that contains ~ adds parts and makes this throw.
            if (partials.Length != 2 && partials.Length != 3)
                throw new System.ArgumentException(nameof(serializationData));

            Path = partials[0];
            // Pairs that do not split into exactly two pieces on = are dropped, and an empty
            // parameter part gives an empty dictionary.
            Parameters = partials[1].Split(ParametersSeparator, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(param => param.Split('='))
                .Where(kvp => kvp.Length == 2)
                .ToDictionary(kvp => kvp[0], kvp => kvp[1]);

            // The literal "force" or the serialized bool text "True" sets this.
            ForceLoad = partials.Length > 2 && (partials[2] == "force" || (bool.TryParse(partials[2], out var force) && force));

            // Built the same way as in the constructor, so home~id=5~True yields Key
            // home~id=5~force.
            Key = Path + CacheKeySeparator + string.Join(ParametersSeparator, Parameters.Select(kvp => kvp.Key + '=' + kvp.Value)) +
                  (ForceLoad ? CacheKeySeparator + "force" : string.Empty);
        }
    }
}
