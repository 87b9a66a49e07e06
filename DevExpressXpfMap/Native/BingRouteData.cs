/*
 * Calculates routes through the Bing route service and shows them as polylines with waypoint
 * pushpins. CalculateRoute records the waypoint descriptions and sends the waypoints with the
 * current route options, while CalculateRoutesFromMajorRoads asks for routes toward one
 * destination. When the XML arrives, CreateResult converts each service route into a
 * BingRouteResult and picks waypoint markers from either the recorded descriptions or the leg
 * descriptions. The result then raises RouteCalculated, and CreateMapItems draws the routes. Both
 * request methods return at once while IsBusy is set; the base class clears it on response, error
 * or cancel.
 */
using System;
using System.Collections.Generic;
using DevExpress.Map;
using System.Windows.Media;
using DevExpress.Utils.Serializing.Helpers;
using DevExpress.Map.Native;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpf.Map.Native.Internal;
using DevExpress.Xpf.Utils;
namespace DevExpress.Xpf.Map.Native {
	public class BingRouteData : BingInformationDataBase {
		/// <summary>
		/// Shared defaults for every instance; RouteStroke and RouteStrokeStyle use these until
		/// they are set.
		/// </summary>
		internal static Brush DefaultRouteStroke = new SolidColorBrush(Color.FromArgb(255, 138, 251, 255));
		internal static StrokeStyle DefaultStrokeStyle = new StrokeStyle() { Thickness = 3 };
		/// <summary>
		/// Descriptions of the waypoints from the latest CalculateRoute call, read when its
		/// response arrives to label the waypoint pushpins.
		/// </summary>
		IList<string> pointsDescriptions = new List<string>();
		BingRouteOptions defaultRouteOptions = new BingRouteOptions();
		BingRouteOptions routeOptions;
		internal BingRouteOptions RouteOptions {
			get { return routeOptions; }
			set {
				if(routeOptions == value) return;
				routeOptions = value;
			}
		}
		/// <summary>
		/// Falls back to a default BingRouteOptions instance when RouteOptions is null, so a
		/// request always has a mode, an optimization and a distance unit.
		/// </summary>
		BingRouteOptions ActualRouteOptions { get { return RouteOptions == null ? defaultRouteOptions : RouteOptions; } }
		Brush routeStroke = DefaultRouteStroke;
		internal Brush RouteStroke {
			get { return routeStroke; }
			set {
				if(routeStroke == value) return;
				routeStroke = value;
			}
		}
		StrokeStyle routeStrokeStyle = DefaultStrokeStyle;
		internal StrokeStyle RouteStrokeStyle {
			get { return routeStrokeStyle; }
			set {
				if(routeStrokeStyle == value) return;
				routeStrokeStyle = value;
			}
		}
		public event BingRouteCalculatedEventHandler RouteCalculated;
		protected override RequestResultBase CreateResult(XmlProvidedEventArgs e) {
			BingRouteServiceInfo serviceInfo = new BingRouteServiceInfo(e.Xml);
			List<BingRouteResult> bingResults = new List<BingRouteResult>();
			for(int i = 0; i < serviceInfo.Routes.Length; i++) {
				bingResults.Add(CreateBingRouteResult(serviceInfo.Routes[i]));
			}
			// A single route gets markers at its legs' start and end points, labelled with the
			// recorded descriptions. Several routes, as from major-roads requests, get one marker
			// per leg, labelled with the leg's own description.
			List<RouteWaypoint> intermediatePoints = bingResults.Count == 1 ? GetIntermediatePoints(bingResults[0].Legs) : CreateMajorRoutesDescriptions(bingResults);
			return new RouteCalculationResult(RequestResultCode.Success, null, bingResults, intermediatePoints);
		}
		protected override void ProcessResponseResult(RequestResultBase result, object userState) {
			if(RouteCalculated != null)
				RouteCalculated(this, new BingRouteCalculatedEventArgs((RouteCalculationResult)result, null, false, userState));
		}
		protected override MapItem[] CreateMapItems(RequestResultBase result, object userState) {
			RouteCalculationResult routeResult = (RouteCalculationResult)result;
			// Polylines fill the first slots and pushpins follow. For example, one route with
			// three waypoints gives four items: the route at 0 and pushpins at 1 to 3.
			MapItem[] items = new MapItem[routeResult.IntermediatePoints.Count + routeResult.RouteResults.Count];
			for(int i = 0; i < routeResult.RouteResults.Count; i++) {
				// All routes share the same brush and stroke style objects, in both normal and
				// highlighted state.
				MapPolyline route = new MapPolyline() {
					Stroke = RouteStroke,
					HighlightStroke = RouteStroke,
					StrokeStyle = RouteStrokeStyle,
					HighlightStrokeStyle = RouteStrokeStyle
				};
				BingRouteResult bingResult = routeResult.RouteResults[i];
				foreach(GeoPoint point in bingResult.RoutePath)
					route.Points.Add(point);
				items[i] = route;
			}
			for(int i = 0; i < routeResult.IntermediatePoints.Count; i++) {
				RouteWaypoint intermediatePoint = routeResult.IntermediatePoints[i];
				items[i + routeResult.RouteResults.Count] = new MapPushpin() {
					Location = intermediatePoint.Location,
					Information = intermediatePoint.Description,
					ToolTipPattern = intermediatePoint.Description
				};
			}
			return items;
		}
		void UpdatePointsDescriptions(List<RouteWaypoint> waypoints) {
			pointsDescriptions.Clear();
			foreach(RouteWaypoint waypoint in waypoints) {
				pointsDescriptions.Add(waypoint.Description);
			}
		}
		List<RouteWaypoint> GetIntermediatePoints(List<BingRouteLeg> legs) {
			List<RouteWaypoint> points = new List<RouteWaypoint>();
			// Descriptions match the route only when there is one more description than there are
			// legs. Otherwise only the first description is placed, at the first leg's start, or
			// nothing is placed if either list is empty.
			if(legs.Count + 1 != pointsDescriptions.Count) {
				if(legs.Count > 0 && pointsDescriptions.Count > 0)
					points.Add(new RouteWaypoint(pointsDescriptions[0], legs[0].StartPoint));
				return points;
			}
			// For three descriptions and two legs: description 0 goes at the start of leg 0,
			// description 1 at the start of leg 1, and description 2 at the end of leg 1.
			int index = legs.Count;
			for(int i = 0; i < index; i++)
				points.Add(new RouteWaypoint(pointsDescriptions[i], legs[i].StartPoint));
			points.Add(new RouteWaypoint(pointsDescriptions[index], legs[index - 1].EndPoint));
			return points;
		}
		List<RouteWaypoint> CreateMajorRoutesDescriptions(List<BingRouteResult> routeResults) {
			List<RouteWaypoint> points = new List<RouteWaypoint>();
			for(int i = 0; i < routeResults.Count; i++) {
				foreach(BingRouteLeg leg in routeResults[i].Legs) {
					points.Add(new RouteWaypoint(leg.Description, leg.StartPoint));
				}
			}
			return points;
		}
		BingRouteResult CreateBingRouteResult(RouteData routeResult) {
			// The service gives durations in seconds, which become TimeSpans here. Leg endpoints
			// use the service's actual start and end coordinates.
			List<GeoPoint> routePath = new List<GeoPoint>(routeResult.RoutePath.Points.Length);
			foreach(CoordinatesCore point in routeResult.RoutePath.Points) {
				routePath.Add(ServiceUtils.ConvertToGeoPoint(point));
			}
			List<BingRouteLeg> legs = new List<BingRouteLeg>(routeResult.RouteLegs.Length);
			foreach(RouteLeg leg in routeResult.RouteLegs) {
				List<BingItineraryItem> itineraryItems = new List<BingItineraryItem>(leg.ItineraryItems.Length);
				foreach(ItineraryItem item in leg.ItineraryItems) {
					List<BingItineraryItemWarning> itineraryWarnings = new List<BingItineraryItemWarning>(item.Warnings.Length);
					foreach(Warning warning in item.Warnings) {
						itineraryWarnings.Add(new BingItineraryItemWarning(warning.Text, BingServicesUtils.ConvertToBingWarningType(warning.WarningType), BingServicesUtils.ConvertToBingSeverity(warning.Severity)));
					}
					itineraryItems.Add(new BingItineraryItem(ServiceUtils.ConvertToGeoPoint(item.ManeuverPoint), BingServicesUtils.ConvertToBingManeuverType(item.Instruction.ManeuverType), item.Instruction.Text, itineraryWarnings, item.TravelDistance, TimeSpan.FromSeconds(item.TravelDuration), item.CompassDirection, BingServicesUtils.ConvertToBingDetail(item.Detail), BingServicesUtils.ConvertToBinHints(item.Hints), item.SideOfStreet, item.Signs, item.TowardsRoadName));
				}
				legs.Add(new BingRouteLeg(new GeoPoint(leg.ActualStart.Latitude, leg.ActualStart.Longitude), new GeoPoint(leg.ActualEnd.Latitude, leg.ActualEnd.Longitude), (LocationInformation)BingServicesUtils.CreateInfoLocation(leg.StartLocation), (LocationInformation)BingServicesUtils.CreateInfoLocation(leg.EndLocation), itineraryItems, leg.Description, leg.TravelDistance, TimeSpan.FromSeconds(leg.TravelDuration)));
			}
			return new BingRouteResult(routePath, routeResult.TravelDistance, TimeSpan.FromSeconds(routeResult.TravelDuration), TimeSpan.FromSeconds(routeResult.TravelDurationTraffic), legs, BingServicesUtils.ConvertToSearchBoundingBox(routeResult.BoundingBox));
		}
		public void CalculateRoute(List<RouteWaypoint> waypoints, string culture, object userState) {
			if(IsBusy) return;
			IsBusy = true;
			// Descriptions are stored before the request so the response handler can pair them
			// with the returned legs.
			UpdatePointsDescriptions(waypoints);
			RestClient = RestClientFactory.CreateBingRouteRestClient(ActualBingKey, culture, waypoints, ActualRouteOptions.Mode, ActualRouteOptions.RouteOptimization, ActualRouteOptions.DistanceUnit);
			RestClient.BeginRequest(userState);
		}
		public void CalculateRoutesFromMajorRoads(RouteWaypoint destination, string culture, object userState) {
			if(IsBusy) return;
			IsBusy = true;
			// The recorded descriptions are left untouched here. If this request returns a single
			// route, GetIntermediatePoints matches it against the descriptions from the last
			// CalculateRoute call.
			RestClient = RestClientFactory.CreateBingMajorRoutesRestClient(ActualBingKey, culture, destination, ActualRouteOptions.DistanceUnit);
			RestClient.BeginRequest(userState);
		}
	}
}
