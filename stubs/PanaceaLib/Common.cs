// Stand-in for the host library's machine helpers and its registry of server addresses, which come
// from the appSettings keys "HospitalServer" and "ManagementServer" (this machine by default).
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace PanaceaLib
{
    public static class Common
    {
        public static string Path() => Utils.Path();

        /// <summary>The physical address of the first working adapter that is not a loopback.</summary>
        public static string GetMacAddress()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .FirstOrDefault();
        }

        /// <summary>Renames the computer; the new name holds after a restart.</summary>
        public static void SetMachineName(string name)
        {
            Process.Start("wmic", $"computersystem where name=\"{System.Environment.MachineName}\" call rename name=\"{name}\"").WaitForExit();
        }
    }

    public class ServerInformation
    {
        public string HospitalServer { get; set; }
        public string ManagementServer { get; set; }
    }

    public static class PanaceaRegistry
    {
        public static Task<ServerInformation> GetServerInformation()
        {
            return Task.FromResult(new ServerInformation
            {
                HospitalServer = ConfigurationManager.AppSettings["HospitalServer"] ?? "http://localhost:8080/",
                ManagementServer = ConfigurationManager.AppSettings["ManagementServer"] ?? "http://localhost:8081/"
            });
        }

        /// <summary>Keeps the management server in the program's config file, where the next start reads it.</summary>
        public static void SetManagementServer(string address)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("ManagementServer");
            config.AppSettings.Settings.Add("ManagementServer", address);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
