/*
 * Requests elevations for a list of geographic points from the Bing elevation service and turns
 * the reply into results and pushpins. Each request replaces RestClient and carries an
 * ElevationUserState holding the requested points. When the base class receives the XML,
 * CreateResult pairs the returned elevations with those points by index. ProcessResponseResult
 * then raises ElevationsCalculated, and CreateMapItems builds one pushpin per result, labelled
 * with its elevation.
 */
using DevExpress.Map;
using DevExpress.Map.Native;
using DevExpress.Xpf.Map.Native.Internal;
using DevExpress.Xpf.Utils;
using System;
using System.Collections.Generic;
namespace DevExpress.Xpf.Map.Native {
	public class BingElevationData : BingInformationDataBase {
		public event ElevationsCalculatedEventHandler ElevationsCalculated;
		/// <summary>
		/// No IsBusy check is made here, so a new request replaces the current client, and events
		/// from the old client are no longer handled.
		/// </summary>
		void RequestElevationData(List<GeoPoint> points, object userState) {
			RestClient = RestClientFactory.CreateBingElevationRestClient(ActualBingKey, points);
			RestClient.BeginRequest(userState);
		}
		protected override RequestResultBase CreateResult(XmlProvidedEventArgs e) {
			BingElevationServiceInfo serviceInfo = new BingElevationServiceInfo(e.Xml);
			ElevationUserState userState = (ElevationUserState)e.UserState;
			// Result i takes elevation i and requested point i, so the reply must hold no more
			// elevations than points were requested.
			ElevationInformation[] results = new ElevationInformation[serviceInfo.Elevations.Length];
			for(int i = 0; i < results.Length; i++) {
				results[i] = new ElevationInformation() {
					Elevation = serviceInfo.Elevations[i],
					Location = userState.Points[i]
				};
			}
			return new ElevationRequestResult(results, RequestResultCode.Success, String.Empty);
		}
		protected override void ProcessResponseResult(RequestResultBase result, object userState) {
			if(ElevationsCalculated != null)
				ElevationsCalculated(this, new ElevationsCalculatedEventArgs((ElevationRequestResult)result, null, false, userState));
		}
		protected override MapItem[] CreateMapItems(RequestResultBase result, object userState) {
			ElevationRequestResult restResult = (ElevationRequestResult)result;
			MapItem[] placemarksArray = new MapItem[restResult.Locations.Length];
			for(int i = 0; i < placemarksArray.Length; i++) {
				// Text shows the elevation through ToString, while Information keeps the whole
				// ElevationInformation.
				placemarksArray[i] = new MapPushpin() {
					Information = restResult.Locations[i],
					Text = restResult.Locations[i].Elevation.ToString(), 
					Location = restResult.Locations[i].Location
				};
			}
			return placemarksArray;
		}
		public void RequestPointElevation(GeoPoint point) {
			RequestPointsElevations(new List<GeoPoint>() { point });
		}
		public void RequestPointsElevations(List<GeoPoint> points) {
			RequestElevationData(points, new ElevationUserState() { Points = points });
		}
		public void RequestPointsElevations(List<GeoPoint> points, object userState) {
			RequestElevationData(points, new ElevationUserState() { Points = points, UserState = userState });
		}
		public override string ToString() { 
			return "(BingElevationData)";
		}
	}
}
