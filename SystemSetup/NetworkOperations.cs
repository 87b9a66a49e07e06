/*
 * Reports internet access as true only when a network interface is up and a ping to google.com
 * succeeds. The check runs on the thread pool so callers can await it without blocking the UI.
 */
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace SystemSetup
{
    public static class NetworkOperations
    {
        const string Google = "google.com";

        public static Task<bool> InternetAccess()
        {
            return Task.Run(() =>
            {
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    return false;
                }

                using var ping = new Ping();
                try
                {
                    var reply = ping.Send(Google);
                    return reply != null && reply.Status == IPStatus.Success;
                }
                catch (PingException)
                {
                    // Only PingException maps to false; any other exception surfaces through the
                    // returned task.
                    return false;
                }
            });
        }
    }
}
