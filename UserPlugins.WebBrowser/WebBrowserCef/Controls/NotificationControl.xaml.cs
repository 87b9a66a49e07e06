/*
 * Page that shows a Text string and sets itself as DataContext, so its XAML can bind straight to
 * Text.
 */
using System.Windows.Controls;

namespace UserPlugins.WebBrowserCef.Controls
{
    /// <summary>
    /// Interaction logic for NotificationControl.xaml
    /// </summary>
    public partial class NotificationControl : PanaceaLib.Controls.PanaceaPage
    {
        public string Text { get; set; }

        public NotificationControl()
        {
            InitializeComponent();
            DataContext = this;
        }
    }
}
