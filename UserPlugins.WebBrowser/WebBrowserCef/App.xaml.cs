/*
 * Declares an empty WPF application class with no startup logic.
 */
using System.Windows;

namespace UserPlugins.WebBrowserCef
{
    public class App : Application
    {
    }
}
