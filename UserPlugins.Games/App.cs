/*
 * WPF application class; its constructor adds nothing to the base Application.
 */
namespace UserPlugins.Games
{
    using System.Windows;

    public class App : Application
    {
        public App()
        {
        }
    }
}
