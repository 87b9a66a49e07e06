/*
 * Edits the management server address held by a GeneralInfoViewMoel, prefilling the box with the
 * current value, selected so typing replaces it.
 */
using System.Windows;
using MahApps.Metro.Controls;
using PanaceaLib;
using SystemSetup.ViewModels;

namespace SystemSetup.Windows
{
	public partial class ChangeManagementServer : MetroWindow
	{
		private readonly GeneralInfoViewMoel _generalInfo;

		public ChangeManagementServer(ref GeneralInfoViewMoel generalInfo)
		{
			InitializeComponent();

			_generalInfo = generalInfo;
			txt.Text = generalInfo.ManagementServer;
			txt.SelectAll();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			// The view model is set first so bound views show the new address, then the registry
			// stores it; the text is kept as typed, empty text included.
			_generalInfo.ManagementServer = txt.Text;
			PanaceaRegistry.SetManagementServer(txt.Text);
			Close();
		}
	}
}
