// Stand-in for SimpleWifi: the access points in range come from the device file wifi.txt, one per
// line, "<name>;<signal strength 0-100>;<password>" (no password: an open network). Connecting
// succeeds when the password given matches the file's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;

namespace SimpleWifi
{
    public class Wifi
    {
        public List<AccessPoint> GetAccessPoints()
        {
            var path = Path.Combine(Environment.GetEnvironmentVariable("DEVICE_STANDINS_DIR") ?? Directory.GetCurrentDirectory(), "wifi.txt");
            return (File.Exists(path) ? File.ReadAllLines(path) : new string[0])
                .Select(line => line.Split(';'))
                .Where(parts => parts.Length >= 2)
                .Select(parts => new AccessPoint(parts[0], uint.Parse(parts[1]), parts.Length > 2 ? parts[2] : ""))
                .ToList();
        }
    }

    public class AccessPoint
    {
        private readonly string _password;

        internal AccessPoint(string name, uint signalStrength, string password)
        {
            Name = name;
            SignalStrength = signalStrength;
            _password = password;
        }

        public string Name { get; }

        public uint SignalStrength { get; }

        internal bool IsSecure => _password != "";

        /// <summary>
        /// The overwriteProfile argument is ignored here, while SimpleWifi uses it to decide
        /// whether to replace a profile already stored for the network.
        /// </summary>
        public Task ConnectAsync(AuthRequest request, bool overwriteProfile, Action<bool> onConnectComplete)
        {
            return Task.Run(() => onConnectComplete(!IsSecure || request.Password == _password));
        }

        /// <summary>The WLAN profile of this network, as netsh imports it.</summary>
        public string GetProfileXML()
        {
            // This stub always builds a fresh profile from Name and the password, unlike
            // SimpleWifi, which returns the stored profile's XML and an empty string when none
            // exists.
            var name = SecurityElement.Escape(Name);
            var security = IsSecure
                ? "<authEncryption><authentication>WPA2PSK</authentication><encryption>AES</encryption><useOneX>false</useOneX></authEncryption>"
                  + "<sharedKey><keyType>passPhrase</keyType><protected>false</protected><keyMaterial>" + SecurityElement.Escape(_password) + "</keyMaterial></sharedKey>"
                : "<authEncryption><authentication>open</authentication><encryption>none</encryption><useOneX>false</useOneX></authEncryption>";
            return "<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">"
                + "<name>" + name + "</name><SSIDConfig><SSID><name>" + name + "</name></SSID></SSIDConfig>"
                + "<connectionType>ESS</connectionType><connectionMode>auto</connectionMode>"
                + "<MSM><security>" + security + "</security></MSM></WLANProfile>";
        }
    }

    public class AuthRequest
    {
        private readonly AccessPoint _accessPoint;

        public AuthRequest(AccessPoint accessPoint)
        {
            _accessPoint = accessPoint;
        }

        public bool IsPasswordRequired => _accessPoint.IsSecure;

        public string Password { get; set; }
    }
}
