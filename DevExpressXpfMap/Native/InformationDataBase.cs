/*
 * Common base for map information providers: it exposes the IInformationData response event and
 * builds pushpins for results. Subclasses call RaiseDataResponse with finished map items. They
 * call CreatePushpin to place a result, optionally with a trace from the requested point to the
 * found one.
 */
using DevExpress.Map;
using DevExpress.Map.Native;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Map.Native;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
namespace DevExpress.Xpf.Map.Native {
	[NonCategorized]
	public abstract class InformationDataBase : IInformationData {
		public virtual bool IsBusy { get; protected set; }
		event EventHandler<RequestCompletedEventArgs> onDataResponse;
		/// <summary>
		/// The event is implemented explicitly, so handlers can attach only through the
		/// IInformationData interface.
		/// </summary>
		event EventHandler<RequestCompletedEventArgs> IInformationData.OnDataResponse {
			add { onDataResponse += value; }
			remove { onDataResponse -= value; } 
		}
		protected void RaiseDataResponse(MapItem[] items, Exception error, bool cancelled, object userState) {
			if(onDataResponse != null)
				onDataResponse(this, new RequestCompletedEventArgs(items, error, cancelled, userState));
		}
		protected MapPushpin CreatePushpin(GeoPoint requestLocation, GeoPoint actualLocation, LocationInformation content) {
			MapPushpin pushpin = new MapPushpin();
			// With a requested location, the pushpin starts there and gets a one-step trace and an
			// ease-out location animation before being moved to the actual location below. Without
			// one, it is simply placed at the actual location.
			if(requestLocation != null) {
				pushpin.Location = requestLocation;
				pushpin.TraceDepth = 1;
				pushpin.TraceStroke = CreateDefaultTraceStroke();
				pushpin.TraceStrokeStyle = CreateDefaultTraceStrokeStyle();
				pushpin.LocationChangedAnimation = new PushpinLocationAnimation() { 
					EasingFunction = new SineEase() { EasingMode = EasingMode.EaseOut }
				};
			}
			pushpin.Information = content;
			pushpin.Location = actualLocation;
			return pushpin;
		}
		/// <summary>
		/// A new brush and a new style are built for each pushpin, so no two pushpins share these
		/// objects.
		/// </summary>
		Brush CreateDefaultTraceStroke() {
			GradientStopCollection collection = new GradientStopCollection() { 
				new GradientStop() { Color = Color.FromArgb(0, 0, 255, 255), Offset = 0f},
				new GradientStop() { Color = Color.FromArgb(30, 0, 255, 255), Offset = 0.3f},
				new GradientStop() { Color = Color.FromArgb(255, 0, 255, 255), Offset = 1f}
			};
			return new RadialGradientBrush() { GradientStops = collection, GradientOrigin = new Point(0, 0), Center = new Point(0, 0), RadiusX = 1, RadiusY = 1};
		}
		StrokeStyle CreateDefaultTraceStrokeStyle() {
			return new StrokeStyle() {
				DashArray = new DoubleCollection() { 0.05d, 2 },
				DashCap = PenLineCap.Round,
				StartLineCap = PenLineCap.Round,
				EndLineCap = PenLineCap.Round,
				Thickness = 5
			};
		}
	}
}
