/*
 * Holds the Bing key for the Bing data classes derived from it, and substitutes an empty key when
 * the key verifier reports the key as restricted for the running application.
 */
using DevExpress.Map;
using DevExpress.Map.Native;
using System;
using DevExpress.Xpf.Map.Native.Internal;
using DevExpress.Xpf.Utils;
using System.Reflection;
namespace DevExpress.Xpf.Map.Native {
	public abstract class BingInformationDataBase : RestInformationDataBase {
		bool isKeyRestricted = false;
		protected string ActualBingKey {
			get { return IsKeyRestricted ? string.Empty : BingKey; }
		}
		string bingKey = String.Empty;
		bool IsKeyRestricted { get { return isKeyRestricted; } }
		internal string BingKey {
			get { return bingKey; }
			set {
				// Restriction is re-evaluated only when the key actually changes. The check uses
				// the entry assembly's full name, or an empty string when there is no entry
				// assembly.
				if(bingKey == value) return;
				bingKey = value;
				OnBingKeyChanged();
			}
		}
		void OnBingKeyChanged() {
			Assembly entryAssembly = Assembly.GetEntryAssembly();
			isKeyRestricted = DevExpress.Map.Native.DXBingKeyVerifier.IsKeyRestricted(BingKey, entryAssembly != null ? entryAssembly.FullName : String.Empty);
		}
		static BingInformationDataBase() {
			DXBingKeyVerifier.RegisterPlatform("Xpf");
		}
	}
}
