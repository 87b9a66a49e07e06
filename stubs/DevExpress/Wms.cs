// Stand-in for the DevExpress WMS and map-view types: coordinates and bounds, the image provider
// base, a plain map control, and the WMS capabilities parser (WMS 1.1.1 and 1.3.0) with the
// service it describes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using DevExpress.Map;
using DevExpress.Map.Native;
using DevExpress.Xpf.Map;
using DevExpress.Xpf.Map.Native;
using DevExpress.Xpf.Map.Native.Internal;

namespace DevExpress.Map
{
    public class CoordPoint
    {
    }

    /// <summary>A box from (X1, Y1) to (X2, Y2), the smaller values first.</summary>
    public class CoordBounds
    {
        public static readonly CoordBounds Empty = new CoordBounds(0, 0, 0, 0);

        public CoordBounds(double x1, double y1, double x2, double y2)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }

        public double X1 { get; }
        public double Y1 { get; }
        public double X2 { get; }
        public double Y2 { get; }

        public bool IsEmpty => X2 <= X1 || Y2 <= Y1;

        public static CoordBounds Intersect(CoordBounds a, CoordBounds b)
        {
            var bounds = new CoordBounds(Math.Max(a.X1, b.X1), Math.Max(a.Y1, b.Y1), Math.Min(a.X2, b.X2), Math.Min(a.Y2, b.Y2));
            return bounds.IsEmpty ? Empty : bounds;
        }
    }

    public struct MapSizeCore
    {
        public MapSizeCore(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
    }

    public interface IUnitConverter
    {
    }

    /// <summary>Converts points between a map's coordinates and a CRS.</summary>
    public interface ICoordPointConverter
    {
        string CRSCode { get; }
    }
}

namespace DevExpress.Map.Native
{
    public abstract class CoordObjectFactory
    {
    }

    public class CartesianPointFactory : CoordObjectFactory
    {
        public static readonly CartesianPointFactory Instance = new CartesianPointFactory();
    }

    /// <summary>The converter used while there is no map view: it names no CRS.</summary>
    public class EmptyCoordinateConverterCore : ICoordPointConverter
    {
        public EmptyCoordinateConverterCore(CoordObjectFactory factory)
        {
        }

        public string CRSCode => string.Empty;
    }
}

namespace DevExpress.Xpf.Map
{
    public abstract class ProjectionBase
    {
        public static readonly ProjectionBase DefaultProjection = new GeographicProjection();

        /// <summary>The longitudes and latitudes the projection shows.</summary>
        public abstract CoordBounds GetBoundingBox();

        private class GeographicProjection : ProjectionBase
        {
            public override CoordBounds GetBoundingBox() => new CoordBounds(-180, -90, 180, 90);
        }
    }

    /// <summary>The map's geographic coordinate system, in the CRS codes a WMS server names.</summary>
    public class MapCoordinateSystem
    {
        private static readonly string[] Supported = { "EPSG:4326", "CRS:84" };

        public string GetAvailableCrsCode(IEnumerable<string> codes) => codes.FirstOrDefault(c => Supported.Contains(c.ToUpperInvariant())) ?? string.Empty;

        public ICoordPointConverter GetPointConverter(string crsCode) => new Converter(crsCode);

        private class Converter : ICoordPointConverter
        {
            public Converter(string crsCode) => CRSCode = crsCode;
            public string CRSCode { get; }
        }
    }

    /// <summary>The map view the providers draw into: a plain holder of its zoom, centre and size.</summary>
    public class MapControl : IUnitConverter
    {
        public static readonly CoordPoint DefaultCenterPoint = new CoordPoint();

        /// <summary>
        /// ZoomLevel and CenterPoint stay at 1 and the default point in this stub, unlike
        /// DevExpress MapControl, where both can be set and change as the user zooms and pans.
        /// </summary>
        public double ZoomLevel { get; } = 1;
        public CoordPoint CenterPoint { get; } = DefaultCenterPoint;
        public Size ViewportInPixels { get; set; } = new Size(800, 600);
        public MapCoordinateSystem CoordinateSystem { get; } = new MapCoordinateSystem();

        /// <summary>Takes the providers' new bounds into account; this view draws nothing.</summary>
        public void UpdateBoundingRect()
        {
        }
    }

    public abstract class WmsPointConverterBase : ICoordPointConverter
    {
        public abstract string CRSCode { get; }
    }

    public class WmsLayer
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public List<string> CrsCodes { get; } = new List<string>();
        public CoordBounds GeoBounds { get; set; } = CoordBounds.Empty;
        public Dictionary<string, CoordBounds> Bounds { get; } = new Dictionary<string, CoordBounds>();
        public WmsLayerCollection Children { get; } = new WmsLayerCollection();

        public IEnumerable<WmsLayer> SelfAndDescendants() => new[] { this }.Concat(Children.SelectMany(c => c.SelfAndDescendants()));
    }

    public class WmsLayerCollection : List<WmsLayer>
    {
    }

    /// <summary>The image of the map view: a WMS GetMap request for the view's box and size.</summary>
    public class WmsImageSource
    {
        internal IWmsContextProvider Context { get; set; }

        public Uri GetMapUri()
        {
            var box = Context.BoundingBox;
            var size = Context.ViewportInPixels;
            return new Uri(string.Format(CultureInfo.InvariantCulture, Context.UriPattern, box.X1, box.Y1, box.X2, box.Y2, (int)size.Width, (int)size.Height));
        }
    }

    public delegate void CapabilitiesResponsedEventHandler(object sender, EventArgs e);

    /// <summary>A provider of map images from a server.</summary>
    public abstract class MapImageDataProviderBase : MapDependencyObject
    {
        private MapControl _view;

        public MapControl View
        {
            get { return _view; }
            set
            {
                _view = value;
                OnViewChanged();
            }
        }

        public object ImageSource { get; private set; }

        public event MapWebRequestEventHandler WebRequest;

        public abstract ProjectionBase Projection { get; }

        protected internal virtual bool ShouldShowErrorMessage => true;

        protected virtual void OnViewChanged()
        {
        }

        protected internal abstract CoordBounds GetBoundingRect();

        protected internal abstract bool CheckCompatibility();

        protected void SetImageSource(WmsImageSource source)
        {
            source.Context = this as IWmsContextProvider;
            ImageSource = source;
        }

        protected void RaiseWebRequest(MapWebRequestEventArgs e)
        {
            WebRequest?.Invoke(this, e);
        }
    }
}

namespace DevExpress.Xpf.Map.Native
{
    /// <summary>What a WMS image source needs from its provider.</summary>
    public interface IWmsContextProvider
    {
        string UriPattern { get; }
        double ZoomLevel { get; }
        CoordPoint CenterPoint { get; }
        MapSizeCore ViewportInPixels { get; }
        MapSizeCore MaxSize { get; }
        IUnitConverter UnitConverter { get; }
        CoordBounds BoundingBox { get; }
        ICoordPointConverter GetPointConverter();
    }

    public class WmsService
    {
        public string Version { get; set; }
        public string ServerUri { get; set; }
        public string GetMapAddress { get; set; }
        public string ActiveLayerName { get; set; }
        public string ActiveCrsCode { get; set; }
        public MapSizeCore MaxSize { get; set; }
        public WmsLayer Layer { get; set; } = new WmsLayer();

        public CoordBounds GeoBounds => Layer.GeoBounds;

        private WmsLayer ActiveLayer => Layer.SelfAndDescendants().FirstOrDefault(l => l.Name == ActiveLayerName);

        /// <summary>The GetMap request of the active layer and CRS; {0}-{3} take the box, {4} and {5} the size.</summary>
        public string MapQueryPattern
        {
            get
            {
                var address = string.IsNullOrEmpty(GetMapAddress) ? ServerUri : GetMapAddress;
                var crs = Version == "1.3.0" ? "CRS" : "SRS";
                return address + (address.Contains("?") ? (address.EndsWith("?") || address.EndsWith("&") ? "" : "&") : "?")
                    + "SERVICE=WMS&VERSION=" + Version + "&REQUEST=GetMap&LAYERS=" + Uri.EscapeDataString(ActiveLayerName ?? "")
                    + "&STYLES=&" + crs + "=" + ActiveCrsCode + "&BBOX={0},{1},{2},{3}&WIDTH={4}&HEIGHT={5}&FORMAT=image/png";
            }
        }

        /// <summary>The CRS codes of the layer, with those it inherits from its parents.</summary>
        public IEnumerable<string> GetSupportedCRSCodes(string layerName)
        {
            return Layer.SelfAndDescendants().FirstOrDefault(l => l.Name == layerName)?.CrsCodes ?? new List<string>();
        }

        /// <summary>The active layer's box in the CRS, or its geographic box.</summary>
        public CoordBounds GetActualBoundingBox(string crsCode)
        {
            var layer = ActiveLayer ?? Layer;
            if (layer.Bounds.TryGetValue(crsCode ?? "", out var bounds))
                return bounds;
            var geo = layer.GeoBounds;
            // WMS 1.3.0 orders EPSG:4326 latitude first.
            return Version == "1.3.0" && crsCode == "EPSG:4326" ? new CoordBounds(geo.Y1, geo.X1, geo.Y2, geo.X2) : geo;
        }
    }

    public class WpfWmsServiceFactory
    {
        public static readonly WpfWmsServiceFactory Instance = new WpfWmsServiceFactory();

        public WmsService CreateService() => new WmsService();
    }

    /// <summary>Reads a WMS GetCapabilities reply.</summary>
    public static class CapabilityResponseParser
    {
        private static double Number(XElement element, string attribute) => double.Parse((string)element.Attribute(attribute) ?? element.Text(attribute) ?? "0", CultureInfo.InvariantCulture);

        public static WmsService Parse(WpfWmsServiceFactory factory, XDocument document)
        {
            var service = factory.CreateService();
            var root = document.Root;
            service.Version = (string)root.Attribute("version");
            var info = root.Child("Service");
            service.MaxSize = new MapSizeCore(double.Parse(info.Text("MaxWidth") ?? "0", CultureInfo.InvariantCulture), double.Parse(info.Text("MaxHeight") ?? "0", CultureInfo.InvariantCulture));
            var resource = root.Child("Capability").Child("Request").Child("GetMap")?.All("OnlineResource").FirstOrDefault();
            service.GetMapAddress = (string)resource?.Attributes().FirstOrDefault(a => a.Name.LocalName == "href");
            var layer = root.Child("Capability").Child("Layer");
            if (layer != null)
                service.Layer = ReadLayer(layer, null);
            return service;
        }

        private static WmsLayer ReadLayer(XElement element, WmsLayer parent)
        {
            var layer = new WmsLayer { Name = element.Text("Name"), Title = element.Text("Title"), GeoBounds = parent?.GeoBounds ?? CoordBounds.Empty };
            layer.CrsCodes.AddRange((parent?.CrsCodes ?? new List<string>()).Concat(element.Children("CRS").Concat(element.Children("SRS")).SelectMany(c => c.Value.Split(' '))).Distinct());
            var geographic = element.Child("EX_GeographicBoundingBox");
            var latLon = element.Child("LatLonBoundingBox");
            if (geographic != null)
                layer.GeoBounds = new CoordBounds(Number(geographic, "westBoundLongitude"), Number(geographic, "southBoundLatitude"), Number(geographic, "eastBoundLongitude"), Number(geographic, "northBoundLatitude"));
            else if (latLon != null)
                layer.GeoBounds = new CoordBounds(Number(latLon, "minx"), Number(latLon, "miny"), Number(latLon, "maxx"), Number(latLon, "maxy"));
            if (parent != null)
                foreach (var bounds in parent.Bounds)
                    layer.Bounds[bounds.Key] = bounds.Value;
            foreach (var box in element.Children("BoundingBox"))
                layer.Bounds[(string)box.Attribute("CRS") ?? (string)box.Attribute("SRS") ?? ""] = new CoordBounds(Number(box, "minx"), Number(box, "miny"), Number(box, "maxx"), Number(box, "maxy"));
            layer.Children.AddRange(element.Children("Layer").Select(child => ReadLayer(child, layer)));
            return layer;
        }
    }
}
