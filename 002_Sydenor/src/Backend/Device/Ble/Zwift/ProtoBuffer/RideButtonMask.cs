using Proto = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;

namespace Sydenor.Backend.Device.Ble.Zwift.ProtoBuffer
{
    /// <summary>Mask that contains which buttons were pressed for this packet based on the RideButtonType. This field is only included if any RideButtons have changed state.</summary>
    public enum RideButtonMask {
        /// <summary>Button 1 on the Zwift Ride steering controller.</summary>
        [pbr::OriginalName("LEFT_BTN")] LeftBtn = 1,
        /// <summary>Button 2 on the Zwift Ride steering controller.</summary>
        [pbr::OriginalName("UP_BTN")] UpBtn = 2,
        /// <summary>Button 3 on the Zwift Ride steering controller.</summary>
        [pbr::OriginalName("RIGHT_BTN")] RightBtn = 4,
        /// <summary>Button 4 on the Zwift Ride steering controller.</summary>
        [pbr::OriginalName("DOWN_BTN")] DownBtn = 8,
        /// <summary>Button A on the Zwift Ride right controller.</summary>
        [pbr::OriginalName("A_BTN")] ABtn = 16,
        /// <summary>Button B on the Zwift Ride right controller.</summary>
        [pbr::OriginalName("B_BTN")] BBtn = 32,
        /// <summary>Button Y on the Zwift Ride right controller.</summary>
        [pbr::OriginalName("Y_BTN")] YBtn = 64,
        /// <summary>Button Z on the Zwift Ride right controller.</summary>
        [pbr::OriginalName("Z_BTN")] ZBtn = 128,
        /// <summary>Virtual Shift Up button on the left controller.</summary>
        [pbr::OriginalName("SHFT_UP_L_BTN")] ShftUpLBtn = 256,
        /// <summary>Virtual Shift Down Button on the left controller.</summary>
        [pbr::OriginalName("SHFT_DN_L_BTN")] ShftDnLBtn = 512,
        /// <summary>Left Power-Up Button.</summary>
        [pbr::OriginalName("POWERUP_L_BTN")] PowerupLBtn = 1024,
        /// <summary>Left ON/OFF Button.</summary>
        [pbr::OriginalName("ONOFF_L_BTN")] OnoffLBtn = 2048,
        /// <summary>Virtual Shift Up button on the right controller.</summary>
        [pbr::OriginalName("SHFT_UP_R_BTN")] ShftUpRBtn = 4096,
        /// <summary>Virtual Shift Down button on the right controller.</summary>
        [pbr::OriginalName("SHFT_DN_R_BTN")] ShftDnRBtn = 8192,
        /// <summary>Right Power-Up button.</summary>
        [pbr::OriginalName("POWERUP_R_BTN")] PowerupRBtn = 65536,
        /// <summary>Right ON/OFF enum.</summary>
        [pbr::OriginalName("ONOFF_R_BTN")] OnoffRBtn = 131072,
    }
}
