/*
 * Lists the visible Wi-Fi access points, strongest signal first. Selecting one reveals the connect
 * button and password box. Connecting looks the access point up again by name and starts an
 * asynchronous connection, with a loading overlay shown meanwhile. The completion callback hides
 * the overlay and, on success, saves the profile and closes the window.
 */
using System.IO;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls;
using PanaceaLib;
using SimpleWifi;

namespace PanaceaSupportSystem.Windows
{
	public partial class Networks : MetroWindow
	{
		private Wifi wifi = new Wifi();
		/// <summary>
		/// Set by ConnectButton_Click and read by OnConnectedComplete, so it links the request to
		/// its callback.
		/// </summary>
		private AccessPoint _lastAP;

		public Networks()
		{
			InitializeComponent();
			// If scanning fails, the list stays empty and the no-wireless message is not shown.
			try
			{
				var accessPoints =
					wifi.GetAccessPoints().OrderByDescending(ap => ap.SignalStrength).ToList();
				ssids.ItemsSource = accessPoints;

				if (accessPoints.Count == 0)
					NoWirelessBlock.Visibility = Visibility.Visible;
			}
			catch
			{
				//ignore
			}
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void ConnectButton_Click(object sender, RoutedEventArgs e)
		{
			LoadGrid.Visibility = Visibility.Visible;
			try
			{
				// Takes a fresh scan result whose name matches the selection, not the selected
				// object itself; no selection or no match throws into the catch below.
				_lastAP =
					wifi.GetAccessPoints()
						.First(ap => ap.Name == ((AccessPoint) ssids.SelectedItem).Name);
				AuthRequest authRequest = new AuthRequest(_lastAP);

				if (authRequest.IsPasswordRequired)
				{
					authRequest.Password = pass.Text;
				}

#pragma warning disable 4014
				// Not awaited; the callback may run off the UI thread, which is why it marshals UI
				// changes through the Dispatcher.
				_lastAP.ConnectAsync(authRequest, true, OnConnectedComplete);
#pragma warning restore 4014
			}
			catch
			{
				MessageBox.Show("Could not connect to the selected network");
				LoadGrid.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// On success the profile is saved as wifi/&lt;name&gt;.xml under Common.Path(), with
		/// characters invalid in a file name replaced by _. At an automatic start, App imports
		/// every file in that folder with netsh.
		/// </summary>
		private void OnConnectedComplete(bool success)
		{
			Dispatcher.Invoke(() =>
			{
				LoadGrid.Visibility = Visibility.Collapsed;
			});
			if (!success)
			{
				MessageBox.Show("Could not connect");
				return;
			}

			if (!Directory.Exists($"{Common.Path()}wifi"))
				Directory.CreateDirectory($"{Common.Path()}wifi");

			// Example: a network named Lobby/5G is saved as Lobby_5G.xml.
			File.WriteAllText($"{Common.Path()}wifi/{string.Join("_", _lastAP.Name.Split(Path.GetInvalidFileNameChars()))}.xml", _lastAP.GetProfileXML());

			Dispatcher.Invoke(Close);
		}

		private void Ssids_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Both panels are hidden together whenever nothing is selected.
			ConnectButton.Visibility = PasswordPanel.Visibility = ssids.SelectedItem == null ? Visibility.Collapsed : Visibility.Visible;
		}
    }
}
