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

		private void Button2_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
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
