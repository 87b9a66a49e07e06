using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PanaceaLib;

namespace UserPlugins.WebBrowser
{
    /// <summary>
    /// A favourite web page. Favorites is the signed-in user's list, which WebBrowserPage sets.
    /// </summary>
    [DataContract]
    public class Link : ServerItem
    {
        public static List<ServerItem> Favorites { get; set; } = new List<ServerItem>();

        [DataMember(Name = "dataUrl")]
        public string DataUrl { get; set; }

        public void AddToFavorites()
        {
            Favorites.Add(this);
        }

        public void RemoveFromFavorites()
        {
            // Removes only the first entry with a matching Id.
            if (Favorites.Any(l => l.Id == Id))
                Favorites.Remove(Favorites.First(l => l.Id == Id));
        }
    }
}
