/*
 * Lists the file names in the Scripts folder, sorted by name, and runs the chosen one by
 * rebuilding its full path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls;
using PanaceaLib;

namespace SystemSetup.Windows
{
	/// <summary>
	/// Lists the scripts in Common.Path() + "Scripts", where ChangeComputerName finds its own, and
	/// runs the one chosen.
	/// </summary>
	public partial class RunScript : MetroWindow
	{
		public RunScript()
		{
			InitializeComponent();

			var path = Common.Path() + "Scripts";
			// Without the folder the list stays empty, so OK does nothing.
			if (Directory.Exists(path))
				scripts.ItemsSource = Directory.GetFiles(path).Select(Path.GetFileName).OrderBy(n => n).ToList();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			if (scripts.SelectedItem == null)
				return;
			try
			{
				// WaitForExit blocks the window until the script ends, and only then closes it; a
				// start failure shows its message instead.
				Process.Start(Common.Path() + "Scripts/" + scripts.SelectedItem).WaitForExit();
				Close();
			}
			catch (Exception exception)
			{
				MessageBox.Show(exception.Message);
			}
		}
	}
}
