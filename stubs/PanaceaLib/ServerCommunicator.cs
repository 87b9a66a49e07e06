// Stand-in for the host library's server client: GETs JSON from the hospital server, whose address is
// the appSettings key "HospitalServer" (this machine by default), and reads it with DataContractJsonSerializer.
using System;
using System.Configuration;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

namespace PanaceaLib.Implementations.ServerCommunication
{
    [DataContract]
    public class ServerResponse<T>
    {
        [DataMember(Name = "success")]
        public bool Success { get; set; }

        [DataMember(Name = "result")]
        public T Result { get; set; }

    }

    public class ServerCommunicator
    {
        public ServerCommunicator(string address)
        {
            Address = new Uri(address);
        }

        public Uri Address { get; }

        /// <summary>GET api/{path} and read the JSON reply.</summary>
        public async Task<ServerResponse<T>> GetObject<T>(string path)
        {
            using (var client = new WebClient())
            {
                var data = await client.DownloadDataTaskAsync(new Uri(Address, "api/" + path));
                using (var stream = new System.IO.MemoryStream(data))
                    return (ServerResponse<T>)new DataContractJsonSerializer(typeof(ServerResponse<T>)).ReadObject(stream);
            }
        }

        /// <summary>An absolute path or URL (C:\..., \\server\..., http://...) stays as it is; a server-relative
        /// one ("media/x" or "/media/x") is resolved against the server.</summary>
        public string RelativeToAbsoluteFromServer(string url)
        {
            Uri absolute;
            return string.IsNullOrEmpty(url) || (!url.StartsWith("/") && Uri.TryCreate(url, UriKind.Absolute, out absolute))
                ? url
                : new Uri(Address, url).ToString();
        }

        public Task<ServerResponse<object>> PopularNotify(string plugin, string type, string id)
        {
            return GetObject<object>($"popular/{plugin}/{type}/{id}/");
        }

        public Task<ServerResponse<object>> PopularNotifyPage(string plugin)
        {
            return GetObject<object>($"popular/{plugin}/");
        }

        public Task<ServerResponse<object>> FavoriteNotify(string plugin, string id)
        {
            return GetObject<object>($"add_favorite/{plugin}/{id}/");
        }

        public Task<ServerResponse<object>> FavoriteRemove(string plugin, string id)
        {
            return GetObject<object>($"remove_favorite/{plugin}/{id}/");
        }

        internal static ServerCommunicator FromSettings()
        {
            return new ServerCommunicator(ConfigurationManager.AppSettings["HospitalServer"] ?? "http://localhost:8080/");
        }
    }
}
