/*
 * Reverse-geocodes a point through the Bing location service and reports the addresses found.
 * RequestLocationInformation starts the request with the caller's culture and user state. The XML
 * reply becomes a GeocodeRequestResult, which is raised through LocationInformationReceived and
 * then turned into one pushpin per location.
 */
using DevExpress.Map;
using DevExpress.Map.Native;
using DevExpress.Utils.Serializing.Helpers;
using DevExpress.Xpf.Map.Native.Internal;
using System.Windows.Media.Animation;
namespace DevExpress.Xpf.Map.Native {
	public class BingGeocodeData : BingInformationDataBase {
		public event LocationInformationReceivedEventHandler LocationInformationReceived;
		protected override RequestResultBase CreateResult(XmlProvidedEventArgs e) {
			BingLocationServiceInfo serviceInfo = new BingLocationServiceInfo(e.Xml);
			return CreateResultInternal(serviceInfo.Locations, serviceInfo.IsValidResponse);
		}
		protected override void ProcessResponseResult(RequestResultBase result, object userState) {
			if(LocationInformationReceived != null)
				LocationInformationReceived(this, new LocationInformationReceivedEventArgs((GeocodeRequestResult)result, null, false, userState));
		}
		protected override MapItem[] CreateMapItems(RequestResultBase result, object userState) {
			GeocodeRequestResult locationResult = (GeocodeRequestResult)result;
			LocationInformation[] locations = locationResult.Locations;
			MapItem[] pushpins = new MapItem[locations.Length];
			// Only a PlacemarkMouseClickState user state supplies a requested point. Any other
			// state gives null, and the pushpins then get no trace or animation from
			// CreatePushpin.
			GeoPoint requestedLocation = GetRequestedLocation(userState);
			for(int i = 0; i < pushpins.Length; i++) {
				pushpins[i] = CreatePushpin(requestedLocation, locations[i].Location, locations[i]);
			}
			return pushpins;
		}
		GeoPoint GetRequestedLocation(object userState) {
			PlacemarkMouseClickState state = userState as PlacemarkMouseClickState;
			if(state == null) return null;
			return state.Location;
		}
		/// <summary>
		/// A response flagged invalid still returns the converted locations, but with code NotFound
		/// instead of Success.
		/// </summary>
		internal GeocodeRequestResult CreateResultInternal(BingLocationData[] locations, bool isValidResponse) {
			LocationInformation[] informationLocations = BingServicesUtils.CreateInfoLocations(locations);
			return new GeocodeRequestResult(isValidResponse ? RequestResultCode.Success : RequestResultCode.NotFound, null, informationLocations);
		}
		public void RequestLocationInformation(GeoPoint location, string culture, object userState) {
			// Assigning RestClient moves the event subscriptions to the new client before the
			// request starts.
			RestClient = RestClientFactory.CreateBingGeocodeRestClient(ActualBingKey, culture, location);
			RestClient.BeginRequest(userState);
		}
	}
}
