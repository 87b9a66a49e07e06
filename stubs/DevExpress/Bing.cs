// Stand-in for the DevExpress Bing service plumbing: the REST client and its factory, which builds
// each request against the base address in the appSettings key "BingServicesAddress" (this machine
// by default), the readers of the Bing REST replies, and the result types the map code builds.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using DevExpress.Map.Native;
using DevExpress.Xpf.Map.Native.Internal;

namespace DevExpress.Xpf.Map.Native
{
    public interface ISupportWebRequest
    {
        event MapWebRequestEventHandler WebRequest;
    }

    public class XmlProvidedEventArgs : EventArgs
    {
        public XmlProvidedEventArgs(XDocument xml, object userState)
        {
            Xml = xml;
            UserState = userState;
        }

        public XDocument Xml { get; }

        public object UserState { get; }
    }

    /// <summary>Sends one GET request and raises Response with the reply's XML, or Error.</summary>
    public class WpfRESTClient
    {
        private readonly WebClient _client = new WebClient();

        public WpfRESTClient(Uri uri)
        {
            Uri = uri;
            _client.DownloadStringCompleted += (s, e) =>
            {
                if (e.Error != null || e.Cancelled)
                {
                    Error?.Invoke(this, new AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
                    return;
                }
                XDocument xml;
                try
                {
                    xml = XDocument.Parse(e.Result);
                }
                catch (Exception error)
                {
                    Error?.Invoke(this, new AsyncCompletedEventArgs(error, false, e.UserState));
                    return;
                }
                Response?.Invoke(this, new XmlProvidedEventArgs(xml, e.UserState));
            };
        }

        public Uri Uri { get; }

        public event MapWebRequestEventHandler WebRequest;

        public event EventHandler<XmlProvidedEventArgs> Response;

        public event EventHandler<AsyncCompletedEventArgs> Error;

        public void BeginRequest(object userState)
        {
            // In this stub the arguments raised here carry nothing, so handlers cannot set headers
            // or credentials on the request the way they can through the DevExpress
            // MapWebRequestEventArgs.
            WebRequest?.Invoke(this, new MapWebRequestEventArgs());
            _client.DownloadStringAsync(Uri, userState);
        }

        public void Abort()
        {
            _client.CancelAsync();
        }
    }

    /// <summary>Builds the request of each service from its arguments.</summary>
    public static class RestClientFactory
    {
        /// <summary>
        /// Every request in this stub goes to the appSettings address, or to localhost when the key
        /// is absent, not to the Bing Maps REST service that the DevExpress Bing providers call.
        /// </summary>
        private static Uri BaseAddress => new Uri(ConfigurationManager.AppSettings["BingServicesAddress"] ?? "http://localhost:8090/REST/v1/");

        private static string Point(double latitude, double longitude) => latitude.ToString(CultureInfo.InvariantCulture) + "," + longitude.ToString(CultureInfo.InvariantCulture);

        private static WpfRESTClient Create(string path, IEnumerable<string> parameters)
        {
            return new WpfRESTClient(new Uri(BaseAddress, path + "?o=xml&" + string.Join("&", parameters.Where(p => p != null))));
        }

        private static string Parameter(string name, string value) => string.IsNullOrEmpty(value) ? null : name + "=" + Uri.EscapeDataString(value);

        public static WpfRESTClient CreateBingSearchRestClient(string key, string query, string culture, CoordinatesCore anchor, BingBoundingBoxCore box, int resultsCount)
        {
            return Create("Locations", new[]
            {
                Parameter("q", query), Parameter("c", culture), Parameter("maxResults", resultsCount.ToString(CultureInfo.InvariantCulture)),
                anchor == null ? null : Parameter("ul", Point(anchor.Latitude, anchor.Longitude)),
                box == null ? null : Parameter("umv", Point(box.South, box.West) + "," + Point(box.North, box.East)),
                Parameter("key", key)
            });
        }

        public static WpfRESTClient CreateBingGeocodeRestClient(string key, string culture, GeoPoint location)
        {
            return Create("Locations/" + Point(location.Latitude, location.Longitude), new[] { Parameter("c", culture), Parameter("key", key) });
        }

        public static WpfRESTClient CreateBingElevationRestClient(string key, List<GeoPoint> points)
        {
            return Create("Elevation/List", new[] { Parameter("points", string.Join(",", points.Select(p => Point(p.Latitude, p.Longitude)))), Parameter("key", key) });
        }

        public static WpfRESTClient CreateBingRouteRestClient(string key, string culture, List<RouteWaypoint> waypoints, BingTravelMode mode, BingRouteOptimization optimization, DistanceMeasureUnit unit)
        {
            var points = waypoints.Select((w, i) => Parameter("wp." + i, Point(w.Location.Latitude, w.Location.Longitude)));
            return Create("Routes/" + mode, points.Concat(new[]
            {
                Parameter("optmz", optimization.ToString()), Parameter("du", unit == DistanceMeasureUnit.Mile ? "mi" : "km"),
                Parameter("rpo", "Points"), Parameter("c", culture), Parameter("key", key)
            }));
        }

        public static WpfRESTClient CreateBingMajorRoutesRestClient(string key, string culture, RouteWaypoint destination, DistanceMeasureUnit unit)
        {
            return Create("Routes/FromMajorRoads", new[]
            {
                Parameter("dest", Point(destination.Location.Latitude, destination.Location.Longitude)),
                Parameter("du", unit == DistanceMeasureUnit.Mile ? "mi" : "km"), Parameter("rpo", "Points"), Parameter("c", culture), Parameter("key", key)
            });
        }

        public static WpfRESTClient CreateWMSRestClient(string serverUri)
        {
            return new WpfRESTClient(new Uri(serverUri + (serverUri.Contains("?") ? "&" : "?") + "SERVICE=WMS&REQUEST=GetCapabilities"));
        }
    }
}

namespace DevExpress.Xpf.Map.Native.Internal
{
    /// <summary>Reads the Bing REST replies by element name, whatever their XML namespace.</summary>
    internal static class BingXml
    {
        public static IEnumerable<XElement> All(this XContainer node, string name) => node.Descendants().Where(e => e.Name.LocalName == name);

        public static IEnumerable<XElement> Children(this XContainer node, string name) => node.Elements().Where(e => e.Name.LocalName == name);

        public static XElement Child(this XContainer node, string name) => node?.Children(name).FirstOrDefault();

        public static string Text(this XContainer node, string name) => node.Child(name)?.Value;

        public static double Number(this XContainer node, string name) => double.Parse(node.Text(name) ?? "0", CultureInfo.InvariantCulture);

        public static CoordinatesCore Coordinates(this XContainer node) => node == null ? null : new CoordinatesCore(node.Number("Latitude"), node.Number("Longitude"));

        public static bool IsValid(XDocument xml) => xml.Root.Text("StatusCode") == "200";
    }

    public class BingLocationServiceInfo
    {
        public BingLocationServiceInfo(XDocument xml)
        {
            IsValidResponse = BingXml.IsValid(xml);
            Locations = xml.Root.All("Location").Select(BingLocationData.Read).ToArray();
        }

        public BingLocationData[] Locations { get; }

        public bool IsValidResponse { get; }
    }

    public class BingElevationServiceInfo
    {
        public BingElevationServiceInfo(XDocument xml)
        {
            Elevations = xml.Root.All("Elevations").SelectMany(e => e.Elements()).Select(e => double.Parse(e.Value, CultureInfo.InvariantCulture)).ToArray();
        }

        public double[] Elevations { get; }
    }

    public class BingRouteServiceInfo
    {
        public BingRouteServiceInfo(XDocument xml)
        {
            Routes = xml.Root.All("Route").Select(RouteData.Read).ToArray();
        }

        public RouteData[] Routes { get; }
    }

    public class ElevationUserState
    {
        public List<GeoPoint> Points { get; set; }

        public object UserState { get; set; }
    }
}
