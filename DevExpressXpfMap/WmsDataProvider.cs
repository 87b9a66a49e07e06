/*
 * Supplies map images from a WMS server. Changes to ServerUri, ActiveLayerName and PointConverter
 * copy values into the parsed service when one exists and then re-prepare the image. A non-empty
 * ServerUri also flags a capabilities request. That request's REST client response is parsed into
 * a WmsService, raises ResponseCapabilities with the root layer's children, and rebuilds the image
 * source. Image preparation runs only when ServerUri, ActiveLayerName and View are all set; it
 * picks a CRS code, recomputes the bounding box, asks the MapControl to update its bounding rect,
 * and sets a new WmsImageSource. The IWmsContextProvider members expose view and service state,
 * falling back to defaults when either is null.
 */
using System;
using DevExpress.Map;
using DevExpress.Map.Native;
using System.ComponentModel;
using System.Windows;
using DevExpress.Xpf.Map.Native;
using DevExpress.Xpf.Utils;
using System.Xml.Linq;

namespace DevExpress.Xpf.Map {
    public class WmsDataProvider : MapImageDataProviderBase, IWmsContextProvider {
        /// <summary>
        /// ServerUri has its own changed callback so it can set the capabilities flag before the
        /// shared handler runs.
        /// </summary>
        public static readonly DependencyProperty ServerUriProperty = DependencyPropertyManager.Register("ServerUri", typeof(string), typeof(WmsDataProvider),
            new PropertyMetadata(string.Empty, ServerUriPropertyChanged));
        public static readonly DependencyProperty ActiveLayerNameProperty = DependencyPropertyManager.Register("ActiveLayerName", typeof(string), typeof(WmsDataProvider),
            new PropertyMetadata(string.Empty, ProviderPropertyChanged));
        public static readonly DependencyProperty PointConverterProperty = DependencyPropertyManager.Register("PointConverter", typeof(WmsPointConverterBase), typeof(WmsDataProvider),
            new PropertyMetadata(null, ProviderPropertyChanged));
        /// <summary>
        /// Shared handler for all three properties: copies values into the service, then
        /// PrepareData may start a capabilities request and rebuilds the image.
        /// </summary>
        static void ProviderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            WmsDataProvider dataProvider = d as WmsDataProvider;
            if (dataProvider != null) {
                ApplyServiceProperties(dataProvider);
                dataProvider.PrepareData();
            }
        }
        static void ServerUriPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            WmsDataProvider dataProvider = d as WmsDataProvider;
            if (dataProvider != null) {
                // A null or empty new value clears the flag, so clearing the URI does not start a
                // request; for example "" gives false.
                dataProvider.ShouldRequestCapabilities = !string.IsNullOrEmpty(e.NewValue as string);
                ProviderPropertyChanged(d, e);
            }
        }
        /// <summary>
        /// Does nothing until the first capabilities response creates the service;
        /// InitializeService calls it again so values set earlier reach the new service.
        /// </summary>
        static void ApplyServiceProperties(WmsDataProvider dataProvider) {
            if (dataProvider.service != null) {
                dataProvider.service.ServerUri = dataProvider.ServerUri;
                dataProvider.service.ActiveLayerName = dataProvider.ActiveLayerName;
            }
        }
        /// <summary>
        /// Cached bounding box where Empty means not yet computed; replaced by UpdateBoundingBox or
        /// filled lazily by the BoundingBox member.
        /// </summary>
        CoordBounds bounds = CoordBounds.Empty;
        WpfRESTClient capabilitiesRestClient;
        WmsService service;
        [Category("Behavior")]
        public WmsPointConverterBase PointConverter {
            get { return (WmsPointConverterBase)GetValue(PointConverterProperty); }
            set { SetValue(PointConverterProperty, value); }
        }
        [Category("Behavior")]
        public string ServerUri {
            get { return (string)GetValue(ServerUriProperty); }
            set { SetValue(ServerUriProperty, value); }
        }
        [Category("Behavior")]
        public string ActiveLayerName {
            get { return (string)GetValue(ActiveLayerNameProperty); }
            set { SetValue(ActiveLayerNameProperty, value); }
        }
        /// <summary>
        /// Moving handlers from the old client to the new one means only the current client's
        /// events reach this provider; assigning the same client returns early so handlers are not
        /// added twice.
        /// </summary>
        WpfRESTClient CapabilitiesRestClient {
            get { return capabilitiesRestClient; }
            set {
                if (capabilitiesRestClient == value)
                    return;
                if(capabilitiesRestClient != null)
                    UnsubscribeRestEvents(capabilitiesRestClient);
                capabilitiesRestClient = value;
                if (capabilitiesRestClient != null)
                    SubscribeRestEvents(capabilitiesRestClient);
                
            }
        }
        /// <summary>
        /// Gate for PrepareImageSource: if any of the three is missing, no CRS, bounds or image
        /// work happens.
        /// </summary>
        bool ShouldUpdateImageSource { get { return !string.IsNullOrEmpty(ServerUri) && !string.IsNullOrEmpty(ActiveLayerName) && View != null; } }
        protected internal WmsService Service { get { return service; } }
        protected internal override bool ShouldShowErrorMessage { get { return false; } }
        protected internal bool ShouldRequestCapabilities { get; set; }

        protected override void OnViewChanged() {
            PrepareImageSource();            
        }
        public override ProjectionBase Projection { get { return ProjectionBase.DefaultProjection; } }

        public event CapabilitiesResponsedEventHandler ResponseCapabilities;

        string IWmsContextProvider.UriPattern { get { return service == null ? string.Empty : service.MapQueryPattern; } }
        double IWmsContextProvider.ZoomLevel { get { return View == null ? 1.0 : View.ZoomLevel; } }
        CoordPoint IWmsContextProvider.CenterPoint { get { return View == null ? MapControl.DefaultCenterPoint : View.CenterPoint; } }
        MapSizeCore IWmsContextProvider.ViewportInPixels {
            get {
                if (View == null)
                    return new MapSizeCore();
                Size s = View.ViewportInPixels;
                return new MapSizeCore(s.Width, s.Height);
            }
        }
        MapSizeCore IWmsContextProvider.MaxSize { get { return service == null ? new MapSizeCore() : service.MaxSize; } }
        IUnitConverter IWmsContextProvider.UnitConverter { get { return View as IUnitConverter; } }
        CoordBounds IWmsContextProvider.BoundingBox {
            get {
                // Lazily intersects the service's geographic bounds with the projection's box and
                // caches the result until bounds is reset or replaced.
                if (bounds.IsEmpty)
                    bounds = CoordBounds.Intersect(service.GeoBounds, Projection.GetBoundingBox());
                return bounds;
            }
        }

        /// <summary>
        /// Priority: an explicit PointConverter, then an empty Cartesian converter when there is no
        /// view, then the view coordinate system's converter for the service's active CRS code.
        /// </summary>
        ICoordPointConverter IWmsContextProvider.GetPointConverter() {
            ICoordPointConverter converter = PointConverter;
            if (converter == null) {
                if (View == null)
                    return new EmptyCoordinateConverterCore((CoordObjectFactory)CartesianPointFactory.Instance);
                converter = View.CoordinateSystem.GetPointConverter(service.ActiveCrsCode);
            }
            return converter;
        }

        private WpfRESTClient CreateRestClient()
        {
            return RestClientFactory.CreateWMSRestClient(ServerUri);
        }

        WmsService CreateService(XDocument document, string currentServerUri) {
            // The service is stamped with the URI in effect when the response is handled, not when
            // the request was sent.
            WmsService parsedService = CapabilityResponseParser.Parse(WpfWmsServiceFactory.Instance, document);
            parsedService.ServerUri = currentServerUri;
            return parsedService;
        }

        void UnsubscribeRestEvents(WpfRESTClient client)
        {
            client.Response -= OnCapabilitiesClientResponse;
            client.Error -= OnCapabilitiesClientError;
            client.WebRequest -= OnCapabilitiesClientWebRequest;
        }
        void SubscribeRestEvents(WpfRESTClient client)
        {
            client.Response += OnCapabilitiesClientResponse;
            client.Error += OnCapabilitiesClientError;
            client.WebRequest += OnCapabilitiesClientWebRequest;
        }

        void OnCapabilitiesClientWebRequest(object sender, MapWebRequestEventArgs e)
        {
            RaiseWebRequest(e);
        }
        /// <summary>
        /// Errors are swallowed; the existing service and image stay as they were.
        /// </summary>
        void OnCapabilitiesClientError(object sender, AsyncCompletedEventArgs e) {}
        
        /// <summary>
        /// The service is replaced first so the layers raised and the rebuilt image both come from
        /// the new capabilities.
        /// </summary>
        void OnCapabilitiesClientResponse(object sender, XmlProvidedEventArgs e) {
            InitializeService(e.Xml);
            WmsLayerCollection layers = service.Layer.Children as WmsLayerCollection;
            RaiseResponseCapabilities(layers);
            PrepareImageSource();
        }
 
        internal void InitializeService(XDocument xDocument) {
            service = CreateService(xDocument, ServerUri);
            ApplyServiceProperties(this);
        }

        /// <summary>
        /// The request is asynchronous, so the image is prepared immediately with whatever service
        /// exists and again when the response arrives.
        /// </summary>
        void PrepareData() {
            if (ShouldRequestCapabilities)
                RequestCapabilities();
            PrepareImageSource();
        }

        void UpdateBoundingBox() {
            bounds = service != null ? service.GetActualBoundingBox(GetCRSCode()) : CoordBounds.Empty;
        }

        /// <summary>
        /// The CRS code is set before the bounding box because UpdateBoundingBox uses GetCRSCode;
        /// the cast requires View to be a MapControl.
        /// </summary>
        void PrepareImageSource() {
            if (ShouldUpdateImageSource) {
                UpdateAvailableCrsCode();
                UpdateBoundingBox();
                ((MapControl)View).UpdateBoundingRect();
                UpdateImageSource();
            }
        }

        void UpdateAvailableCrsCode() {
            if (service == null)
                return;
            string crsCode = GetCRSCode();
            // In this class ShowCrsError throws NotSupportedException, so the assignment below
            // runs with an empty code only when an override returns.
            if (string.IsNullOrEmpty(crsCode))
                ShowCrsError();
            service.ActiveCrsCode = crsCode;
        }

        /// <summary>
        /// Order: the PointConverter's code, then the code the view's coordinate system picks from
        /// those the active layer supports, otherwise an empty string.
        /// </summary>
        internal string GetCRSCode() {
            if (PointConverter != null)
                return PointConverter.CRSCode;
            if (View != null && !string.IsNullOrEmpty(ActiveLayerName))
                return View.CoordinateSystem.GetAvailableCrsCode(service.GetSupportedCRSCodes(ActiveLayerName));
            return string.Empty;
        }        
        /// <summary>
        /// Base behaviour throws; derived providers can override to report the missing CRS
        /// differently.
        /// </summary>
        protected virtual void ShowCrsError() {
            throw new NotSupportedException();
        }        
        protected internal override CoordBounds GetBoundingRect() {
            return bounds;
        }
        protected internal override bool CheckCompatibility() {
            return true;           
        }
        void UpdateImageSource() {
            // A fresh instance each time makes the provider replace its current image source.
            SetImageSource(new WmsImageSource());
        }
        protected virtual void RaiseResponseCapabilities(WmsLayerCollection layers) {
            if (ResponseCapabilities != null)
                ResponseCapabilities(this, new CapabilitiesResponsedEventArgs(layers));
        }
        protected override MapDependencyObject CreateObject() {
            return new WmsDataProvider();
        }

        public void RequestCapabilities() {
            // The flag is cleared first, so later property changes do not start new requests until
            // ServerUri is set to a non-empty value again.
            ShouldRequestCapabilities = false;
            // Assigning the new client through the property detaches the previous client's
            // handlers.
            CapabilitiesRestClient = CreateRestClient();
            CapabilitiesRestClient.BeginRequest(null);
        }
    }

    /// <summary>
    /// Carries the layers from a capabilities response; Layers is null when the root layer's
    /// children are not a WmsLayerCollection, since the provider uses an as cast.
    /// </summary>
    public class CapabilitiesResponsedEventArgs : EventArgs {
        readonly WmsLayerCollection layers;
        public WmsLayerCollection Layers { get { return layers; } }
        public CapabilitiesResponsedEventArgs(WmsLayerCollection layers) {
            this.layers = layers;
        }
    }
}
