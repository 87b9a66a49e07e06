/*
 * Serializable radio station model whose favourite state is worked out on each read by looking up
 * its Id in the shared RadioPage.RadioFavorites collection. Adding or removing the station changes
 * that collection and raises change notifications for IsFavorite and Background, so bound views
 * re-read both. Background picks one of two application brush resources from that state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using PanaceaLib;
using PanaceaLib.Multilinguality;

namespace UserPlugins.Radio.Models
{
    [DataContract]
    public class RadioItem : ServerItem
    {
        [DataMember(Name = "stars")]
        public List<string> Stars { get; set; }

        public string StarsJoined => string.Join(", ", Stars.ToArray());

        [DataMember(Name = "description")]
        [IsTranslatable]
        public string Description { get; set; }

        [DataMember(Name = "rating")]
        public double Rating { get; set; }

        [DataMember(Name = "url")]
        public string Url { get; set; }

        public Brush Background
        {
            get
            {
                if (IsFavorite)
                    return (Brush) Application.Current.FindResource("ColorError");
                return (Brush) Application.Current.FindResource("ColorInformation");
            }
        }

        /// <summary>
        /// Gives false when RadioFavorites is null. Matching is by Id, so another instance with the
        /// same Id also counts as a favourite.
        /// </summary>
        public bool IsFavorite => RadioPage.RadioFavorites?.Any(l => l.Id == Id) ?? false;

        public void AddToFavorites()
        {
            RadioPage.RadioFavorites.Add(this);
            OnPropertyChanged("IsFavorite");
            OnPropertyChanged("Background");
        }

        public void RemoveFromFavorites()
        {
            // Removes only the first entry with a matching Id. Both notifications are raised even
            // when nothing matched.
            if (RadioPage.RadioFavorites.Any(l => l.Id == Id))
                RadioPage.RadioFavorites.Remove(RadioPage.RadioFavorites.First(l => l.Id == Id));
            OnPropertyChanged("IsFavorite");
            OnPropertyChanged("Background");
        }
    }
}
