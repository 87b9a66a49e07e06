/*
 * Passes the box's text to Process.Start; a failure shows its message and leaves the window open
 * for another try.
 */
using System;
using System.Diagnostics;
using System.Windows;
using MahApps.Metro.Controls;

namespace SystemSetup.Windows
{
	public partial class RunProgram : MetroWindow
	{
		public RunProgram()
		{
			InitializeComponent();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Process.Start(txt.Text);
				Close();
			}
			catch (Exception exception)
			{
				MessageBox.Show(exception.Message);
			}
		}
	}
}
