/*
 * Manages the current REST request for information providers and routes its outcome to subclasses.
 * A subclass assigns RestClient and starts the request. A response resets IsBusy, is parsed by
 * CreateResult, handed to ProcessResponseResult and then raised as map items. An error or
 * cancellation instead raises an empty item array along with the error.
 */
using System;
using DevExpress.Map;
using System.ComponentModel;
using DevExpress.Xpf.Core.Native;
using DevExpress.Map.Native;
namespace DevExpress.Xpf.Map.Native {
	public abstract class RestInformationDataBase : InformationDataBase, ISupportWebRequest {
		protected abstract void ProcessResponseResult(RequestResultBase result, object userState);
		protected abstract RequestResultBase CreateResult(XmlProvidedEventArgs e);
		protected abstract MapItem[] CreateMapItems(RequestResultBase result, object userState);
		WpfRESTClient client;
		protected WpfRESTClient RestClient {
			get { return client; }
			set {
				if(client == value) return;
				// Moving the subscriptions along with the client means events from a replaced
				// client no longer reach this object.
				if(client != null) UnsubscribeRestEvents(client);
				client = value;
				if(client != null) SubscribeRestEvents(client);
			}
		}
		public event MapWebRequestEventHandler WebRequest;
		void SubscribeRestEvents(WpfRESTClient restClient) {
			restClient.WebRequest += new MapWebRequestEventHandler(OnWebRequest);
			restClient.Response += new EventHandler<XmlProvidedEventArgs>(OnResponse);
			restClient.Error += new EventHandler<AsyncCompletedEventArgs>(OnError);
		}
		void UnsubscribeRestEvents(WpfRESTClient restClient) {
			// Removing freshly created delegates works because delegates with the same target and
			// method compare equal.
			restClient.WebRequest -= new MapWebRequestEventHandler(OnWebRequest);
			restClient.Response -= new EventHandler<XmlProvidedEventArgs>(OnResponse);
			restClient.Error -= new EventHandler<AsyncCompletedEventArgs>(OnError);
		}
		protected virtual void OnWebRequest(object sender, MapWebRequestEventArgs e) {
			if(WebRequest != null)
				WebRequest(this, e);
		}
		protected virtual void OnError(object sender, AsyncCompletedEventArgs e) {
			IsBusy = false;
			RaiseDataResponse(new MapItem[0], e.Error, e.Cancelled, e.UserState);
		}
		protected void OnResponse(object sender, XmlProvidedEventArgs e) {
			// IsBusy is cleared before processing, so handlers of the raised events can start a
			// new request.
			IsBusy = false;
			RequestResultBase result = CreateResult(e);
			ProcessResponseInternal(result, e.UserState);
		}
		internal void ProcessResponseInternal(RequestResultBase result, object userState) {
			ProcessResponseResult(result, userState);
			RaiseDataResponse(CreateMapItems(result, userState), null, false, userState);
		}
		public virtual void Cancel() {
			IsBusy = false;
			if(RestClient != null) {
				RestClient.Abort();
				RestClient = null;
			}
		}
	}
}
