/*
 * A rename dialog, prefilled with the current machine name. OK rewrites installdate.txt if it
 * exists, then fetches server information. When a server address is set, it posts the new name to
 * an API path that includes the MAC address. Outside a debugger it then sets the machine name and
 * runs three scripts in order, ending with restart. Any exception before the scripts is shown in a
 * message box.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using MahApps.Metro.Controls;
using PanaceaLib;

namespace SystemSetup.Windows
{
	public partial class ChangeComputerName : MetroWindow
	{
		public ChangeComputerName()
		{
			InitializeComponent();

			txt.Text = Environment.MachineName;
			// Selecting all lets the first keystroke replace the old name.
			txt.SelectAll();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private async void OkButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Only an existing file is rewritten, with today's UTC date in the culture's short
				// date format.
				if (File.Exists(Common.Path() + "installdate.txt"))
					File.WriteAllText(Common.Path() + "installdate.txt", DateTime.Now.ToUniversalTime().ToShortDateString());
				var info = await PanaceaRegistry.GetServerInformation();
				if (!string.IsNullOrEmpty(info.HospitalServer))
				{
					var uri = new Uri(new Uri(info.HospitalServer), "/api/" + Common.GetMacAddress() + "/test/0/set_terminal_name/");
					var request = (HttpWebRequest)HttpWebRequest.Create(uri);
					request.Method = "POST";

					request.AllowAutoRedirect = false;
					request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
					request.ContentType = "application/x-www-form-urlencoded";
					using (StreamWriter sw = new StreamWriter(request.GetRequestStream()))
					{
						// The name is URL-encoded to fit the form content type set above.
						sw.Write("name=" + WebUtility.UrlEncode(txt.Text));
						sw.Flush();
					}
					using (var response = await request.GetResponseAsync())
					{
						using (var sr = new StreamReader(response.GetResponseStream()))
						{
							Console.WriteLine(sr.ReadToEnd());
						}
					}
				}

				// Under a debugger the rename and scripts are skipped, so only the server call
				// happens.
				if (!System.Diagnostics.Debugger.IsAttached)
				{
					Common.SetMachineName(txt.Text);
					// Each script is awaited until its process exits, so restart runs only after
					// the first two finish; script failures are swallowed by RunScript.
					await RunScript("SecureGPO");
					await RunScript("freeze");

					await RunScript("restart");
				}
			}
			catch (Exception exception)
			{
				MessageBox.Show(exception.Message);
			}
		}

		private async System.Threading.Tasks.Task RunScript(string name)
		{
			try
			{
				// The wait runs off the UI thread, so the window stays responsive.
				await System.Threading.Tasks.Task.Run(() => System.Diagnostics.Process.Start(Common.Path() + "Scripts/" + name + ".cmd").WaitForExit());
			}
			catch
			{
				//ignore
			}
		}
	}
}
