/*
 * Fills the events list with the board name and hardware info lines, then subscribes to the static
 * HardwareControl events. It unsubscribes when the window closes, so the static events keep no
 * handlers of a closed window.
 */
using System;
using System.Windows;
using MahApps.Metro.Controls;
using Melvorix.Hardware;

namespace SystemSetup.Windows
{
	/// <summary>
	/// Lists the terminal's hardware, then each key, handset and jack event while the window is
	/// open.
	/// </summary>
	public partial class HardwareTest : MetroWindow
	{
		public HardwareTest()
		{
			InitializeComponent();

			// Any exception here becomes a line in the list instead of stopping the window from
			// opening.
			try
			{
				events.Items.Add("Board: " + HardwareControl.SelectedBoard);
				HardwareControl.HardwareInfo.ForEach(line => events.Items.Add(line));
				HardwareControl.HardwareButtonPressed += OnButton;
				HardwareControl.HandsetHookStateChanged += OnHandset;
				HardwareControl.AudioJackSense += OnJack;
				Closed += (s, e) =>
				{
					HardwareControl.HardwareButtonPressed -= OnButton;
					HardwareControl.HandsetHookStateChanged -= OnHandset;
					HardwareControl.AudioJackSense -= OnJack;
				};
			}
			catch (Exception exception)
			{
				events.Items.Add(exception.Message);
			}
		}

		private void Add(string line)
		{
			// Every handler goes through the window's Dispatcher, so an event raised on another
			// thread can still add to the list; Invoke returns once the line is added.
			Dispatcher.Invoke(() => events.Items.Add(line));
		}

		private void OnButton(object sender, HardwareButtonPressedEventArgs e)
		{
			Add("Keys: " + string.Join(", ", e.Buttons));
		}

		private void OnHandset(object sender, HandsetHookStateChangedEventArgs e)
		{
			Add("Handset: " + e.CurrentState);
		}

		private void OnJack(object sender, EventArgs e)
		{
			// The jack event carries no data, so both states are read from HardwareControl when it
			// fires.
			Add("Headphone: " + HardwareControl.HeadphoneAttached + ", microphone: " + HardwareControl.ExternalMicrophoneAttached);
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
