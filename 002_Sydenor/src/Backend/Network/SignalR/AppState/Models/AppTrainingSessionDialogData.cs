/*
 * JSON model of a training-session dialog, with a polymorphic Data payload and a free-form
 * ExtraParams dictionary. Equality compares Data by its JSON, serialised with its runtime type,
 * and compares ExtraParams with NullableSequenceEqual. Clone returns a copy whose dictionary and
 * payload are separate objects; the payload is copied through a JSON round trip. GetHashCode
 * leaves out Type and Data, so it only narrows what Equals decides.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Sydenor.Backend.Network.SignalR.AppState.Models.Dialog;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public class AppTrainingSessionDialogData : IDialogData
    {
        /// <summary>
        /// These are static, so System.Text.Json does not serialise them with the dialog.
        /// </summary>
        public static string IsFavourite => "isFavourite";
        public static string RatingSent => "ratingSent";
        public static string UserRating => "userRating";

        [JsonPropertyName("type")]
        public AppTrainingSessionDialogType Type { get; set; }

        [JsonPropertyName("data")]
        public IDialogData Data { get; set; }

        [JsonPropertyName("routeId")]
        public int RouteId { get; set; }

        [JsonPropertyName("itemId")]
        public int ItemId { get; set; }
        
        [JsonPropertyName("personalRecordQty")]
        public int PersonalRecordQty { get; set; }

        /// <summary>
        /// Starts as an empty dictionary, but the setter also accepts null.
        /// </summary>
        [JsonPropertyName("extraParams")]
        public IDictionary<string, object> ExtraParams { get; set; } = new Dictionary<string, object>();

        public override bool Equals(object obj)
        {
            if (!(obj is AppTrainingSessionDialogData otherObj))
            {
                return false;
            }

            // Two distinct payload objects that serialise to the same JSON count as equal; a null
            // payload equals only another null payload.
            return
                Type == otherObj.Type &&
                DataJson() == otherObj.DataJson() &&
                RouteId == otherObj.RouteId &&
                ItemId == otherObj.ItemId &&
                PersonalRecordQty == otherObj.PersonalRecordQty &&
                ExtraParams.NullableSequenceEqual(otherObj.ExtraParams);
        }

        /// <summary>
        /// The dictionary is hashed by reference, not by content, so two equal instances can give
        /// different hash codes when their dictionaries are separate objects.
        /// </summary>
        // Dialog payloads are compared and copied by their JSON, the form the companion app gets.
        private string DataJson() => Data == null ? null : System.Text.Json.JsonSerializer.Serialize(Data, Data.GetType());

        public AppTrainingSessionDialogData Clone()
        {
            // MemberwiseClone copies value fields and shares references; the next two lines
            // replace the shared dictionary and payload.
            var copy = (AppTrainingSessionDialogData)MemberwiseClone();
            // The new dictionary copies entries shallowly, so objects stored as values remain
            // shared with the original.
            copy.ExtraParams = ExtraParams == null ? null : new Dictionary<string, object>(ExtraParams);
            // The payload is round-tripped through JSON with its runtime type, so only what
            // serialises survives in the copy.
            copy.Data = Data == null ? null : (IDialogData)System.Text.Json.JsonSerializer.Deserialize(DataJson(), Data.GetType());
            return copy;
        }

        /// <summary>
        /// Type and Data are left out of the hash, so instances differing only there share a hash
        /// code while Equals still tells them apart. Unchecked lets the multiplications wrap
        /// instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = -2073470524;
                hashCode = hashCode * -1521134295 + RouteId.GetHashCode();
                hashCode = hashCode * -1521134295 + ItemId.GetHashCode();
                hashCode = hashCode * -1521134295 + PersonalRecordQty.GetHashCode();
                hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<System.Collections.Generic.IDictionary<string, object>>.Default.GetHashCode(ExtraParams);
                return hashCode;
            }
        }
    }
}
