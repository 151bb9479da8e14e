/*
 * Event enums whose EnumMember values give the strings used for them when serialized.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Event.Model
{   
    /// <summary>
    /// Custom rule - same json property (called event.type) - different type for participant/organizer
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// For serializers that honor EnumMember, the camelCase value is written, so renaming a
        /// member leaves its serialized form unchanged.
        /// </summary>
        [EnumMember(Value = "race")]
        Race,
        
        [EnumMember(Value = "groupRide")]
        GroupRide,

        [EnumMember(Value = "selfPacedGPS")]
        SelfPacedGPS
    }
    
    /// <summary>
    /// Members run upcoming, warm-up, active, finished, with values 0 to 3.
    /// </summary>
    public enum EventStatus
    {
        [EnumMember(Value = "upcoming")]
        Upcoming,

        [EnumMember(Value = "warmUp")]
        WarmUp,

        [EnumMember(Value = "active")]
        Active, 
        
        [EnumMember(Value = "finished")]
        Finished
    }

    public enum GroupRideMode
    {
        [EnumMember(Value = "reality")]
        Reality,

        [EnumMember(Value = "magnet")]
        Magnet
    }
}
