// Stand-in for the DevExpress map types that the map code (DevExpressXpfMap) uses: written from those callers,
// plain, with only the members they call or override.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DevExpress.Xpf.Core.Native
{
    /// <summary>Keeps a type out of the designer's categories.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NonCategorizedAttribute : Attribute
    {
    }
}

namespace DevExpress.Xpf.Utils
{
    public static class DependencyPropertyManager
    {
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata metadata)
        {
            return DependencyProperty.Register(name, propertyType, ownerType, metadata);
        }
    }
}

namespace DevExpress.Map.Native
{
    /// <summary>Names the member that replaces an obsolete one.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class PreferableMemberAttribute : Attribute
    {
        public PreferableMemberAttribute(string type, string member, string memberType)
        {
        }
    }

    public enum RequestResultCode
    {
        Success,
        NotFound
    }

    public abstract class RequestResultBase
    {
        protected RequestResultBase(RequestResultCode resultCode, string faultReason)
        {
            ResultCode = resultCode;
            FaultReason = faultReason;
        }

        public RequestResultCode ResultCode { get; }

        public string FaultReason { get; }
    }

    public class CoordinatesCore
    {
        public CoordinatesCore(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    /// <summary>A box as the Bing services give it: south, west, north, east.</summary>
    public class BingBoundingBoxCore
    {
        public BingBoundingBoxCore(double south, double west, double north, double east)
        {
            South = south;
            West = west;
            North = north;
            East = east;
        }

        public double South { get; }
        public double West { get; }
        public double North { get; }
        public double East { get; }
    }

    /// <summary>The maker's check of Bing keys: no key can be verified here, so every key counts as restricted.</summary>
    public static class DXBingKeyVerifier
    {
        public static void RegisterPlatform(string platform)
        {
        }

        public static bool IsKeyRestricted(string key, string application)
        {
            return true;
        }
    }
}

namespace DevExpress.Xpf.Map
{
    /// <summary>The base of the map's data objects.</summary>
    public abstract class MapDependencyObject : DependencyObject
    {
        protected static void NotifyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>Makes a new object of the same kind.</summary>
        protected abstract MapDependencyObject CreateObject();
    }

    public class GeoPoint
    {
        public GeoPoint(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString() => Latitude + ", " + Longitude;
    }

    public class MapItem
    {
    }

    public class MapPushpin : MapItem
    {
        public GeoPoint Location { get; set; }
        public object Information { get; set; }
        public string Text { get; set; }
        public string ToolTipPattern { get; set; }
        public int TraceDepth { get; set; }
        public Brush TraceStroke { get; set; }
        public StrokeStyle TraceStrokeStyle { get; set; }
        public PushpinLocationAnimation LocationChangedAnimation { get; set; }
    }

    public class MapPolyline : MapItem
    {
        public List<GeoPoint> Points { get; } = new List<GeoPoint>();
        public Brush Stroke { get; set; }
        public Brush HighlightStroke { get; set; }
        public StrokeStyle StrokeStyle { get; set; }
        public StrokeStyle HighlightStrokeStyle { get; set; }
    }

    public class PushpinLocationAnimation
    {
        public IEasingFunction EasingFunction { get; set; }
    }

    public class StrokeStyle
    {
        public double Thickness { get; set; }
        public DoubleCollection DashArray { get; set; }
        public PenLineCap DashCap { get; set; }
        public PenLineCap StartLineCap { get; set; }
        public PenLineCap EndLineCap { get; set; }
    }

    public class BingAddress
    {
        public string AddressLine { get; set; }
        public string Locality { get; set; }
        public string AdminDistrict { get; set; }
        public string PostalCode { get; set; }
        public string CountryRegion { get; set; }
    }

    /// <summary>A place a service found.</summary>
    public class LocationInformation
    {
        public GeoPoint Location { get; set; }
        public string DisplayName { get; set; }

        public override string ToString() => DisplayName + " (" + Location + ")";
    }

    public class SearchBoundingBox
    {
        public double SouthLatitude { get; set; }
        public double WestLongitude { get; set; }
        public double NorthLatitude { get; set; }
        public double EastLongitude { get; set; }
    }

    public enum DistanceMeasureUnit
    {
        Kilometer,
        Mile
    }

    public class PlacemarkMouseClickState
    {
        public GeoPoint Location { get; set; }
    }

    public interface IInformationData
    {
        event EventHandler<RequestCompletedEventArgs> OnDataResponse;
    }

    public class RequestCompletedEventArgs : AsyncCompletedEventArgs
    {
        public RequestCompletedEventArgs(MapItem[] items, Exception error, bool cancelled, object userState) : base(error, cancelled, userState)
        {
            Items = items;
        }

        public MapItem[] Items { get; }
    }

    public delegate void MapWebRequestEventHandler(object sender, MapWebRequestEventArgs e);

    /// <summary>Raised before a request is sent.</summary>
    public class MapWebRequestEventArgs : EventArgs
    {
    }
}
