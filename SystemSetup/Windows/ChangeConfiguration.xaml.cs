/*
 * Shows the settings file's path and text, and on OK writes the edited text back over the whole
 * file.
 */
using System;
using System.IO;
using System.Windows;
using MahApps.Metro.Controls;
using PanaceaLib;

namespace SystemSetup.Windows
{
	/// <summary>
	/// Edits the terminal's settings file, Common.Path() + "settings.xml".
	/// </summary>
	public partial class ChangeConfiguration : MetroWindow
	{
		private readonly string _path = Common.Path() + "settings.xml";

		public ChangeConfiguration()
		{
			InitializeComponent();

			file.Text = _path;
			// With no file yet the editor starts empty, and OK creates the file.
			if (File.Exists(_path))
				txt.Text = File.ReadAllText(_path);
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			// A failed write shows its message and keeps the window open, so the edited text is
			// not lost.
			try
			{
				File.WriteAllText(_path, txt.Text);
				Close();
			}
			catch (Exception exception)
			{
				MessageBox.Show(exception.Message);
			}
		}
	}
}
