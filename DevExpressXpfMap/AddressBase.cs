/*
 * Base for map address objects, exposing one FormattedAddress dependency property that also serves
 * as the object's string form.
 */
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Map;
using DevExpress.Xpf.Utils;
using System.Windows;
namespace DevExpress.Xpf.Map {
	[NonCategorized]
	public abstract class AddressBase : MapDependencyObject {
		public static readonly DependencyProperty FormattedAddressProperty = DependencyPropertyManager.Register("FormattedAddress", typeof(string), typeof(AddressBase), new PropertyMetadata(null, NotifyPropertyChanged));
		public string FormattedAddress {
			get { return (string)GetValue(FormattedAddressProperty); }
			set { SetValue(FormattedAddressProperty, value); }
		}
		/// <summary>
		/// Returns null when no formatted address has been set, since that is the property's
		/// default.
		/// </summary>
		public override string ToString() {
			return FormattedAddress;
		}
	}
}
