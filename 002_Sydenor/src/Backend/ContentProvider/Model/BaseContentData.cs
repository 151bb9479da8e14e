/*
 * Base for content items whose equality and hashing rest on three values: content id,
 * recommendation id and data type. Subclasses supply the id and type, and the recommendation id is
 * fixed at construction.
 */
using System;
using Sydenor.Backend.ContentProvider.Enums;

namespace Sydenor.Backend.ContentProvider.Model
{
    public abstract class BaseContentData : IContentData, IEquatable<BaseContentData>
    {
        public abstract string ContentId { get; }
        
        public abstract ContentDataType DataType { get; }

        protected BaseContentData(string recommendationId)
        {
            RecommendationId = recommendationId;
        }

        public string RecommendationId { get; }
        
        public bool Equals(BaseContentData? other)
        {
            return other != null && 
                   ContentId == other.ContentId && 
                   RecommendationId == other.RecommendationId &&
                   DataType == other.DataType;
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact same runtime type, whereas the typed Equals overload compares
            // only the three values.
            return obj.GetType() == GetType() && Equals((BaseContentData)obj);
        }
        
        public override int GetHashCode()
        {
            // Hashes the same three values Equals compares, so equal items always produce equal
            // hash codes.
            return HashCode.Combine(RecommendationId, DataType, ContentId);
        }
    }
}
