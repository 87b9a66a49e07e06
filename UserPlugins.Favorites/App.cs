/*
 * Application class for the favorites plugin; its constructor does nothing.
 */
namespace UserPlugins.Favorites
{
    public class App : System.Windows.Application
    {
        public App()
        {
        }
    }
}
