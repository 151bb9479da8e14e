using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Sydenor.Backend.PlatformSpecific
{
    /// <summary>
    /// A device id that stays the same over reinstalls: a hash of the first hardware address.
    /// </summary>
    public class MacAddressDeviceIdProvider : IDeviceIdProvider
    {
        public string GetDeviceId()
        {
            var address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .FirstOrDefault(a => !string.IsNullOrEmpty(a) && a.Any(c => c != '0'));
            if (address == null)
                return null;
            using var sha = SHA256.Create();
            return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(address))).ToLowerInvariant();
        }
    }
}
