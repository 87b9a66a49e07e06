/*
 * Maintenance window with two parts: a list of installed programs read from the registry, and a
 * general-info view model. Its buttons open tool dialogs owned by this window or start external
 * programs. Starting an external program through Process.Start swallows any failure silently. The
 * installed-software list is loaded after the window appears, off the UI thread, and stays null
 * until then. GeneralInfo raises PropertyChanged for bindings, while Software is a dependency
 * property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using PanaceaLib;
using PanaceaSupportSystem.Windows;
using SystemSetup.ViewModels;
using SystemSetup.Windows;

namespace SystemSetup
{
    public partial class Menu : MetroWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// A dependency property, so bindings refresh when Menu_OnLoaded assigns the finished list;
        /// it defaults to null.
        /// </summary>
        public static readonly DependencyProperty SoftwareProperty =
            DependencyProperty.Register("Software", typeof(List<Software>), typeof(Menu),
                new FrameworkPropertyMetadata(null));

        public List<Software> Software
        {
            get => (List<Software>)GetValue(SoftwareProperty);
            set => SetValue(SoftwareProperty, value);
        }
        private GeneralInfoViewMoel _generalInfo;

        public Menu()
        {
            InitializeComponent();
            GeneralInfo = new GeneralInfoViewMoel();
        }

        public GeneralInfoViewMoel GeneralInfo
        {
            get => _generalInfo;
            set
            {
                _generalInfo = value;
                // Raised on every assignment, even when the same instance is set again.
                OnPropertyChanged("GeneralInfo");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private async void Menu_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The registry scan runs on the thread pool, and the assignment after the await runs
            // back on the UI thread, where dependency properties must be set.
            var software = await Task.Run(() => GetInstalledSoftware());
            Software = software.OrderBy(a => a.Name).ToList();
        }

        /// <summary>
        /// Reads every subkey of the machine-wide Uninstall key and returns one entry per program,
        /// unsorted and with duplicates kept.
        /// </summary>
        private List<Software> GetInstalledSoftware()
        {
            var values = new List<Software>();
            var keyPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                foreach (var subKeyName in key.GetSubKeyNames())
                {
                    using (RegistryKey subkey = key.OpenSubKey(subKeyName))
                    {
                        // Entries lacking either value are skipped; for example, a key with only
                        // DisplayName is not listed.
                        if (!subkey.GetValueNames().Contains("DisplayName") || !subkey.GetValueNames().Contains("DisplayVersion"))
                            continue;

                        values.Add(new Software
                        {
                            Name = subkey.GetValue("DisplayName").ToString(),
                            Version = subkey.GetValue("DisplayVersion").ToString()
                        });
                    }
                }
            }

            return values;
        }

        private void CheckNetworkButton_OnClick(object sender, RoutedEventArgs e)
        {
            ShowWindowChild(new Networks());
        }

        private void ChangeNameButton_OnClick(object sender, RoutedEventArgs e)
        {
            ShowWindowChild(new ChangeComputerName());
        }

        private void OpenLauncherButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts the launcher with the /show argument.
                Process.Start(Common.Path() + @"../Launcher/PanaceaLauncher.exe", "/show");
            }
            catch
            {
            }
        }

        private void ShowKeyboardButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists(@"c:\WINDOWS\sysnative\osk.exe"))
                    Process.Start(@"c:\WINDOWS\sysnative\osk.exe");
                else
                    Process.Start("osk.exe");
            }
            catch
            {
            }
        }

        private void EventButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("eventvwr.exe");
            }
            catch
            {
            }
        }

        private void CommandLineButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("cmd.exe");
            }
            catch
            {
            }
        }

        private void RefreshInternetButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Re-runs the internet check on the view model shared with the bindings.
            _generalInfo.CheckInternet();
        }

        private void ShowWindowChild(Window window)
        {
            // Setting the owner ties the dialog to this window; ShowDialog blocks until it closes.
            window.Owner = this;
            window.ShowDialog();
        }

        private void RunProgramButton_OnClick(object sender, RoutedEventArgs e)
        {
            ShowWindowChild(new RunProgram());
        }

        private void RunScriptButton_OnClick(object sender, RoutedEventArgs e)
        {
            ShowWindowChild(new RunScript());
        }

        private void HardwareButton_OnClick(object sender, RoutedEventArgs e)
        {
            ShowWindowChild(new HardwareTest());
        }

        private void ChangeManagementServerButton_OnClick(object sender, RoutedEventArgs e)
        {
            // A property cannot be passed by ref, so a local copy is passed; anything the dialog
            // assigns to it is not written back to GeneralInfo.
            var generalInfo = GeneralInfo;
            ShowWindowChild(new ChangeManagementServer(ref generalInfo));
        }

        private void ChangeConfigurationButton_OnClick(object sender, RoutedEventArgs e)
        {
            ShowWindowChild(new ChangeConfiguration());
        }
    }

    /// <summary>
    /// One row of the installed-software list, filled from DisplayName and DisplayVersion.
    /// </summary>
    public class Software
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
