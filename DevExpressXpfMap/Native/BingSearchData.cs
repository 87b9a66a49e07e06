/*
 * Searches for places by keyword or structured address through the Bing location service and shows
 * each match as a pushpin. Every Search overload funnels into one of two internal methods. These
 * build a search client with the options' result count and an optional culture, anchor point and
 * bounding box, and send the keyword or address line as the request's user state. CreateResult
 * converts the reply into a SearchRequestResult and keeps it for Addresses; the base class then
 * raises SearchCompleted and the map items.
 */
using System.Collections.Generic;
using DevExpress.Map;
using DevExpress.Map.Native;
using System.Windows.Media.Animation;
using System.Linq;
using DevExpress.Xpf.Map.Native.Internal;
using System.Windows;
using DevExpress.Utils.Serializing.Helpers;
namespace DevExpress.Xpf.Map.Native {
	public class BingSearchData : BingInformationDataBase {
		SearchRequestResult requestResult;
		BingSearchOptions searchOptions = new BingSearchOptions();
		internal BingSearchOptions SearchOptions {
			get { return searchOptions; }
			set {
				if(searchOptions == value) return;
				searchOptions = value;
			}
		}
		/// <summary>
		/// Null until the first response; after that it holds the matches from the latest response.
		/// </summary>
		internal IEnumerable<LocationInformation> Addresses { get { return requestResult == null ? null : requestResult.SearchResults; } }
		internal event BingSearchCompletedEventHandler SearchCompleted;
		protected override RequestResultBase CreateResult(XmlProvidedEventArgs e) {
			BingLocationServiceInfo serviceInfo = new BingLocationServiceInfo(e.Xml);
			List<LocationInformation> searchResults = BingServicesUtils.CreateInfoLocations(serviceInfo.Locations).ToList();
			// The user state here is the keyword or address line passed to BeginRequest, so the
			// result records the text that was searched for.
			SearchRequestResult result = new SearchRequestResult(searchResults, (string)e.UserState);
			requestResult = result;
			return result; 
		}
		protected override void ProcessResponseResult(RequestResultBase result, object userState) {
			if(SearchCompleted != null)
				SearchCompleted(this, new BingSearchCompletedEventArgs((SearchRequestResult)result, null, false, userState));
		}
		protected override MapItem[] CreateMapItems(RequestResultBase result, object userState) {
			SearchRequestResult searchResult = (SearchRequestResult)result;
			List<LocationInformation> locations = searchResult.SearchResults;
			MapItem[] pushpins = new MapItem[locations.Count];
			for(int i = 0; i < pushpins.Length; i++) {
				// No requested location is given, so these pushpins are placed directly at the
				// match with no trace or animation.
				pushpins[i] = CreatePushpin(null, locations[i].Location, locations[i]);
			}
			return pushpins;
		}
		void SearchAddressInternal(BingAddress address, string culture, GeoPoint searchAnchorPoint, BingBoundingBoxCore boundingBox) {
			// IsBusy is set but not checked, so a search made while a request is pending replaces
			// the client, and only the newer response is handled.
			IsBusy = true;
			// A null anchor point is sent as null rather than being converted to coordinates.
			RestClient = RestClientFactory.CreateBingSearchRestClient(ActualBingKey, BingServicesUtils.ConvertToAddress(address), culture, searchAnchorPoint == null ? null : new CoordinatesCore(searchAnchorPoint.Latitude, searchAnchorPoint.Longitude), boundingBox, SearchOptions.ResultsCount);
			RestClient.BeginRequest(address.AddressLine);
		}
		void SearchKeywordInternal(string keyword, string culture, GeoPoint searchAnchorPoint, BingBoundingBoxCore boundingBox) {
			IsBusy = true;
			RestClient = RestClientFactory.CreateBingSearchRestClient(ActualBingKey, keyword, culture, searchAnchorPoint == null ? null : new CoordinatesCore(searchAnchorPoint.Latitude, searchAnchorPoint.Longitude), boundingBox, SearchOptions.ResultsCount);
			RestClient.BeginRequest(keyword);
		}
		public void Search(string keyword) {
			SearchKeywordInternal(keyword, null, null, null);
		}
		public void Search(string keyword, GeoPoint searchAnchorPoint) {
			SearchKeywordInternal(keyword, null, searchAnchorPoint, null);
		}	   
		public void Search(string keyword, string culture, GeoPoint searchAnchorPoint, SearchBoundingBox boundingBox) {
			SearchKeywordInternal(keyword, culture, searchAnchorPoint, BingServicesUtils.ConvertToBoundingBox(boundingBox));
		}
		public void Search(BingAddress address) {
			SearchAddressInternal(address, null, null, null);
		}
		public void Search(BingAddress address, string culture, GeoPoint searchAnchorPoint, SearchBoundingBox boundingBox) {
			SearchAddressInternal(address, culture, searchAnchorPoint, BingServicesUtils.ConvertToBoundingBox(boundingBox));
		}
	}
}
