/*
 * Declares SettingsHandler, an empty class with only a parameterless constructor.
 */
namespace SettingsManager
{
    public class SettingsHandler
    {
        public SettingsHandler()
        {
        }
    }
}
