/*
 * Carries the outcome of a Bing search. The event args class hands a result, an error, a
 * cancellation flag and user state straight to the base search-completed args. SearchRequestResult
 * wraps the found locations together with the searched keyword and always reports success with an
 * empty fault reason. Its obsolete members return fixed empty values, and its obsolete constructor
 * keeps only the list and the keyword.
 */
namespace DevExpress.Xpf.Map {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using DevExpress.Map.Native;

    public class BingSearchCompletedEventArgs : SearchCompletedEventArgs {
        public BingSearchCompletedEventArgs(SearchRequestResult requestResult, Exception error, bool cancelled, object userState)
            : base(requestResult, error, cancelled, userState) {
        }
    }

    public class SearchRequestResult : RequestResultBase {
        /// <summary>
        /// Stored as given, not copied; SearchResults hands out this same list, so a caller who
        /// changes it also changes EstimatedMatches.
        /// </summary>
        List<LocationInformation> searchResults;
        string keyword;
        public List<LocationInformation> SearchResults { get { return searchResults; } }
        /// <summary>
        /// Counted from the list on each read, so three locations give 3; throws
        /// NullReferenceException if the constructor received a null list.
        /// </summary>
        public int EstimatedMatches { get { return searchResults.Count; } }
        public string Keyword { get { return keyword; } }

        /// <summary>
        /// Neither argument is checked for null; the status is fixed to Success and the fault
        /// reason to an empty string.
        /// </summary>
        public SearchRequestResult(List<LocationInformation> searchResults, string keyword) : base(RequestResultCode.Success, string.Empty) {
            this.searchResults = searchResults;
            this.keyword = keyword;
        }

        #region Obsolete
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), PreferableMember("SearchRequestResult", "SearchRegion", "LocationInformation"), Obsolete("Due to changing Bing SOAP API to REST API, several options are not supported now. Please refer to the https://msdn.microsoft.com/en-us/library/cc980922.aspx topic to learn more.")]
        public LocationInformation SearchRegion { get { return null; } }
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), PreferableMember("SearchRequestResult", "AlternateSearchRegions", "List`1"), Obsolete("Due to changing Bing SOAP API to REST API, several options are not supported now. Please refer to the https://msdn.microsoft.com/en-us/library/cc980922.aspx topic to learn more.")]
        public List<LocationInformation> AlternateSearchRegions { get { return new List<LocationInformation>(); } }
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), PreferableMember("SearchRequestResult", "Location", "String"), Obsolete("Due to changing Bing SOAP API to REST API, several options are not supported now. Please refer to the https://msdn.microsoft.com/en-us/library/cc980922.aspx topic to learn more.")]
        public string Location { get { return string.Empty; } }
        [PreferableMember("SearchRequestResult", "SearchRequestResult", ""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Obsolete("Due to changing Bing SOAP API to REST API, several options are not supported now. Please refer to the https://msdn.microsoft.com/en-us/library/cc980922.aspx topic to learn more.")]
        public SearchRequestResult(RequestResultCode statusCode, string faultReason, List<LocationInformation> searchResults, LocationInformation searchRegion, List<LocationInformation> alternateSearchRegions, int estimatedMatches, string keyword, string location) : this(searchResults, keyword) {
        }
        #endregion
    }
}
