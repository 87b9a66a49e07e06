// Stand-in for the DevExpress Bing result types: the data read from the replies, what the map code
// builds from them, and the events it raises. Types that only carry data stay plain.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Map.Native;
using DevExpress.Xpf.Map;
using DevExpress.Xpf.Map.Native.Internal;

namespace DevExpress.Map.Native
{
    /// <summary>A Location element of a Bing reply.</summary>
    public class BingLocationData
    {
        public string Name { get; set; }
        public CoordinatesCore Point { get; set; }

        internal static BingLocationData Read(XElement location)
        {
            if (location == null)
                return null;
            return new BingLocationData
            {
                Name = location.Text("Name"),
                Point = location.Child("Point").Coordinates()
            };
        }
    }

    public class RoutePathData
    {
        public CoordinatesCore[] Points { get; set; }
    }

    public class RouteData
    {
        public RoutePathData RoutePath { get; set; }
        public RouteLeg[] RouteLegs { get; set; }
        public double TravelDistance { get; set; }
        public double TravelDuration { get; set; }
        public double TravelDurationTraffic { get; set; }
        public BingBoundingBoxCore BoundingBox { get; set; }

        internal static RouteData Read(XElement route)
        {
            var box = route.Child("BoundingBox");
            return new RouteData
            {
                RoutePath = new RoutePathData { Points = route.Child("RoutePath").All("Point").Select(p => p.Coordinates()).ToArray() },
                RouteLegs = route.Children("RouteLeg").Select(RouteLeg.Read).ToArray(),
                TravelDistance = route.Number("TravelDistance"),
                TravelDuration = route.Number("TravelDuration"),
                TravelDurationTraffic = route.Number("TravelDurationTraffic"),
                BoundingBox = box == null ? null : new BingBoundingBoxCore(box.Number("SouthLatitude"), box.Number("WestLongitude"), box.Number("NorthLatitude"), box.Number("EastLongitude"))
            };
        }
    }

    public class RouteLeg
    {
        public CoordinatesCore ActualStart { get; set; }
        public CoordinatesCore ActualEnd { get; set; }
        public BingLocationData StartLocation { get; set; }
        public BingLocationData EndLocation { get; set; }
        public string Description { get; set; }
        public double TravelDistance { get; set; }
        public double TravelDuration { get; set; }
        public ItineraryItem[] ItineraryItems { get; set; }

        internal static RouteLeg Read(XElement leg)
        {
            return new RouteLeg
            {
                ActualStart = leg.Child("ActualStart").Coordinates(),
                ActualEnd = leg.Child("ActualEnd").Coordinates(),
                StartLocation = BingLocationData.Read(leg.Child("StartLocation")),
                EndLocation = BingLocationData.Read(leg.Child("EndLocation")),
                Description = leg.Text("Description"),
                TravelDistance = leg.Number("TravelDistance"),
                TravelDuration = leg.Number("TravelDuration"),
                ItineraryItems = leg.Children("ItineraryItem").Select(ItineraryItem.Read).ToArray()
            };
        }
    }

    public class Instruction
    {
        public string ManeuverType { get; set; }
        public string Text { get; set; }
    }

    public class Warning
    {
        public string Text { get; set; }
        public string WarningType { get; set; }
        public string Severity { get; set; }
    }

    public class ItineraryItem
    {
        public CoordinatesCore ManeuverPoint { get; set; }
        public Instruction Instruction { get; set; }
        public Warning[] Warnings { get; set; }
        public double TravelDistance { get; set; }
        public double TravelDuration { get; set; }
        public string CompassDirection { get; set; }
        public string[] Detail { get; set; }
        public string[] Hints { get; set; }
        public string SideOfStreet { get; set; }
        public string[] Signs { get; set; }
        public string TowardsRoadName { get; set; }

        internal static ItineraryItem Read(XElement item)
        {
            var instruction = item.Child("Instruction");
            return new ItineraryItem
            {
                ManeuverPoint = item.Child("ManeuverPoint").Coordinates(),
                Instruction = new Instruction { ManeuverType = (string)instruction?.Attribute("maneuverType"), Text = instruction?.Value },
                Warnings = item.Children("Warning").Select(w => new Warning { Text = w.Value, WarningType = (string)w.Attribute("warningType"), Severity = (string)w.Attribute("severity") }).ToArray(),
                TravelDistance = item.Number("TravelDistance"),
                TravelDuration = item.Number("TravelDuration"),
                CompassDirection = item.Text("CompassDirection"),
                Detail = item.Children("Detail").Select(d => d.Text("Name") ?? d.Value).ToArray(),
                Hints = item.Children("Hint").Select(h => h.Value).ToArray(),
                SideOfStreet = item.Text("SideOfStreet"),
                Signs = item.Children("Sign").Select(s => s.Value).ToArray(),
                TowardsRoadName = item.Text("TowardsRoadName")
            };
        }
    }

    public static class ServiceUtils
    {
        public static GeoPoint ConvertToGeoPoint(CoordinatesCore point) => new GeoPoint(point.Latitude, point.Longitude);
    }
}

namespace DevExpress.Utils.Serializing.Helpers
{
    /// <summary>Turns what the Bing replies hold into the map's types.</summary>
    public static class BingServicesUtils
    {
        public static LocationInformation CreateInfoLocation(BingLocationData location)
        {
            return location == null ? null : new LocationInformation
            {
                DisplayName = location.Name,
                Location = location.Point == null ? null : ServiceUtils.ConvertToGeoPoint(location.Point)
            };
        }

        public static LocationInformation[] CreateInfoLocations(BingLocationData[] locations) => locations.Select(CreateInfoLocation).ToArray();

        /// <summary>The address as one query line, its known parts joined by commas.</summary>
        public static string ConvertToAddress(BingAddress address)
        {
            return string.Join(", ", new[] { address.AddressLine, address.Locality, address.AdminDistrict, address.PostalCode, address.CountryRegion }.Where(p => !string.IsNullOrEmpty(p)));
        }

        public static BingBoundingBoxCore ConvertToBoundingBox(SearchBoundingBox box)
        {
            return box == null ? null : new BingBoundingBoxCore(box.SouthLatitude, box.WestLongitude, box.NorthLatitude, box.EastLongitude);
        }

        public static SearchBoundingBox ConvertToSearchBoundingBox(BingBoundingBoxCore box)
        {
            return box == null ? null : new SearchBoundingBox { SouthLatitude = box.South, WestLongitude = box.West, NorthLatitude = box.North, EastLongitude = box.East };
        }

        private static T Parse<T>(string value, T unknown) where T : struct => Enum.TryParse(value, true, out T result) ? result : unknown;

        public static BingManeuverType ConvertToBingManeuverType(string value) => Parse(value, BingManeuverType.Unknown);

        public static BingItineraryWarningType ConvertToBingWarningType(string value) => Parse(value, BingItineraryWarningType.Other);

        public static BingItineraryWarningSeverity ConvertToBingSeverity(string value) => Parse(value, BingItineraryWarningSeverity.None);

        public static List<string> ConvertToBingDetail(string[] detail) => detail.ToList();

        public static List<string> ConvertToBinHints(string[] hints) => hints.ToList();
    }
}

namespace DevExpress.Xpf.Map
{
    public enum BingTravelMode
    {
        Driving,
        Walking
    }

    public enum BingRouteOptimization
    {
        Time,
        Distance
    }

    public enum BingManeuverType
    {
        Unknown,
        DepartStart,
        ArriveFinish,
        TurnLeft,
        TurnRight,
        KeepStraight,
        KeepLeft,
        KeepRight
    }

    public enum BingItineraryWarningType
    {
        Other,
        Accident,
        Congestion,
        RoadClosures,
        TollZone
    }

    public enum BingItineraryWarningSeverity
    {
        None,
        LowImpact,
        Minor,
        Moderate,
        Serious
    }

    public class BingRouteOptions
    {
        public BingTravelMode Mode { get; set; }
        public BingRouteOptimization RouteOptimization { get; set; }
        public DistanceMeasureUnit DistanceUnit { get; set; }
    }

    public class RouteWaypoint
    {
        public RouteWaypoint(string description, GeoPoint location)
        {
            Description = description;
            Location = location;
        }

        public string Description { get; }
        public GeoPoint Location { get; }
    }

    public class BingItineraryItemWarning
    {
        public BingItineraryItemWarning(string text, BingItineraryWarningType type, BingItineraryWarningSeverity severity)
        {
            Text = text;
            Type = type;
            Severity = severity;
        }

        public string Text { get; }
        public BingItineraryWarningType Type { get; }
        public BingItineraryWarningSeverity Severity { get; }
    }

    public class BingItineraryItem
    {
        public BingItineraryItem(GeoPoint location, BingManeuverType maneuver, string maneuverInstruction, List<BingItineraryItemWarning> warnings, double distance, TimeSpan time,
            string compassDirection, List<string> detail, List<string> hints, string sideOfStreet, string[] signs, string towardsRoadName)
        {
            Location = location;
            Maneuver = maneuver;
            ManeuverInstruction = maneuverInstruction;
            Warnings = warnings;
            Distance = distance;
            Time = time;
            CompassDirection = compassDirection;
            Detail = detail;
            Hints = hints;
            SideOfStreet = sideOfStreet;
            Signs = signs;
            TowardsRoadName = towardsRoadName;
        }

        public GeoPoint Location { get; }
        public BingManeuverType Maneuver { get; }
        public string ManeuverInstruction { get; }
        public List<BingItineraryItemWarning> Warnings { get; }
        public double Distance { get; }
        public TimeSpan Time { get; }
        public string CompassDirection { get; }
        public List<string> Detail { get; }
        public List<string> Hints { get; }
        public string SideOfStreet { get; }
        public string[] Signs { get; }
        public string TowardsRoadName { get; }
    }

    public class BingRouteLeg
    {
        public BingRouteLeg(GeoPoint startPoint, GeoPoint endPoint, LocationInformation startLocation, LocationInformation endLocation, List<BingItineraryItem> itinerary, string description, double distance, TimeSpan time)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
            StartLocation = startLocation;
            EndLocation = endLocation;
            Itinerary = itinerary;
            Description = description;
            Distance = distance;
            Time = time;
        }

        public GeoPoint StartPoint { get; }
        public GeoPoint EndPoint { get; }
        public LocationInformation StartLocation { get; }
        public LocationInformation EndLocation { get; }
        public List<BingItineraryItem> Itinerary { get; }
        public string Description { get; }
        public double Distance { get; }
        public TimeSpan Time { get; }
    }

    public class BingRouteResult
    {
        public BingRouteResult(List<GeoPoint> routePath, double distance, TimeSpan time, TimeSpan timeWithTraffic, List<BingRouteLeg> legs, SearchBoundingBox boundingBox)
        {
            RoutePath = routePath;
            Distance = distance;
            Time = time;
            TimeWithTraffic = timeWithTraffic;
            Legs = legs;
            BoundingBox = boundingBox;
        }

        public List<GeoPoint> RoutePath { get; }
        public double Distance { get; }
        public TimeSpan Time { get; }
        public TimeSpan TimeWithTraffic { get; }
        public List<BingRouteLeg> Legs { get; }
        public SearchBoundingBox BoundingBox { get; }
    }

    public class RouteCalculationResult : RequestResultBase
    {
        public RouteCalculationResult(RequestResultCode resultCode, string faultReason, List<BingRouteResult> routeResults, List<RouteWaypoint> intermediatePoints) : base(resultCode, faultReason)
        {
            RouteResults = routeResults;
            IntermediatePoints = intermediatePoints;
        }

        public List<BingRouteResult> RouteResults { get; }
        public List<RouteWaypoint> IntermediatePoints { get; }
    }

    public class GeocodeRequestResult : RequestResultBase
    {
        public GeocodeRequestResult(RequestResultCode resultCode, string faultReason, LocationInformation[] locations) : base(resultCode, faultReason)
        {
            Locations = locations;
        }

        public LocationInformation[] Locations { get; }
    }

    public class ElevationInformation
    {
        public double Elevation { get; set; }
        public GeoPoint Location { get; set; }
    }

    public class ElevationRequestResult : RequestResultBase
    {
        public ElevationRequestResult(ElevationInformation[] locations, RequestResultCode resultCode, string faultReason) : base(resultCode, faultReason)
        {
            Locations = locations;
        }

        public ElevationInformation[] Locations { get; }
    }

    /// <summary>The completed request of a service, with its result.</summary>
    public class ServiceRequestCompletedEventArgs<T> : AsyncCompletedEventArgs where T : RequestResultBase
    {
        public ServiceRequestCompletedEventArgs(T result, Exception error, bool cancelled, object userState) : base(error, cancelled, userState)
        {
            Result = result;
        }

        public T Result { get; }
    }

    public class SearchCompletedEventArgs : ServiceRequestCompletedEventArgs<RequestResultBase>
    {
        public SearchCompletedEventArgs(RequestResultBase result, Exception error, bool cancelled, object userState) : base(result, error, cancelled, userState)
        {
        }
    }

    public class LocationInformationReceivedEventArgs : ServiceRequestCompletedEventArgs<GeocodeRequestResult>
    {
        public LocationInformationReceivedEventArgs(GeocodeRequestResult result, Exception error, bool cancelled, object userState) : base(result, error, cancelled, userState)
        {
        }
    }

    public class ElevationsCalculatedEventArgs : ServiceRequestCompletedEventArgs<ElevationRequestResult>
    {
        public ElevationsCalculatedEventArgs(ElevationRequestResult result, Exception error, bool cancelled, object userState) : base(result, error, cancelled, userState)
        {
        }
    }

    public class BingRouteCalculatedEventArgs : ServiceRequestCompletedEventArgs<RouteCalculationResult>
    {
        public BingRouteCalculatedEventArgs(RouteCalculationResult result, Exception error, bool cancelled, object userState) : base(result, error, cancelled, userState)
        {
        }
    }

    /// <summary>The search result type lives with the map code, so handlers get the base and cast.</summary>
    public delegate void BingSearchCompletedEventHandler(object sender, SearchCompletedEventArgs e);

    public delegate void LocationInformationReceivedEventHandler(object sender, LocationInformationReceivedEventArgs e);

    public delegate void ElevationsCalculatedEventHandler(object sender, ElevationsCalculatedEventArgs e);

    public delegate void BingRouteCalculatedEventHandler(object sender, BingRouteCalculatedEventArgs e);
}
