/*
 * Popup page asking a yes or no question: each button stores its answer in Result, true for yes
 * and false for no, then raises Close, so a listener reads Result after Close fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PanaceaLib.Interfaces;

namespace UserPlugins.WebBrowserCef.Controls
{
    /// <summary>
    /// Interaction logic for YesNoPopup.xaml
    /// </summary>
    public partial class YesNoPopup : PanaceaLib.Controls.PanaceaPage, IPopupResult
    {
        /// <summary>
        /// Registered as a dependency property so Text can be bound or styled from XAML.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(YesNoPopup), new PropertyMetadata(default(string)));

        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Stays null until either button is clicked.
        /// </summary>
        public bool? Result { get; set; }

        /// <summary>
        /// Raised with null event args by both buttons.
        /// </summary>
        public event EventHandler Close;

        public YesNoPopup()
        {
            InitializeComponent();
        }

        private void YesButton_OnClick(object sender, RoutedEventArgs e)
        {
            Result = true;
            Close?.Invoke(this, null);
        }

        private void NoButton_OnClick(object sender, RoutedEventArgs e)
        {
            Result = false;
            Close?.Invoke(this, null);
        }
    }
}
