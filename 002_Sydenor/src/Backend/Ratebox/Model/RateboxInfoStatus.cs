/*
 * Ratebox display status, serialized through EnumMember as uppercase underscore strings such as
 * DO_NOT_SHOW.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Ratebox.Model
{
    public enum RateboxInfoStatus
    {
        [EnumMember(Value = "DO_NOT_SHOW")] DoNotShow,

        [EnumMember(Value = "SHOW")] Show,

        [EnumMember(Value = "RATED")] Rated,

        [EnumMember(Value = "DECLINED")] Declined
    }
}
