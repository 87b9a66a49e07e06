/*
 * Response shape for a games request: a GamesCollection wrapper holding categories. Each category
 * is a ServerGroupItem with a translatable description, a priority and its GameItem entries.
 * GamesList picks the requested category by Id and lists its games.
 */
namespace UserPlugins.Games.Models
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using PanaceaLib;
    using PanaceaLib.Multilinguality;


    [DataContract]
    public class GamesResponse
    {
        /// <summary>
        /// Serialized under the capitalized name GamesCollection, while the nested members use
        /// camel case.
        /// </summary>
        [DataMember(Name = "GamesCollection")]
        public GamesCollection GamesCollection { get; set; }
    }

    [DataContract]
    public class GamesCollection
    {

        [DataMember(Name = "gamesCategories")]
        public List<GamesCategory> Categories { get; set; }

    }

    [DataContract]
    public class GamesCategory : ServerGroupItem
    {
        [DataMember(Name="description")]
        [IsTranslatable(72)]
        public string Description { get; set; }

        private int _priority;

        [DataMember(Name = "priority")]
        public int Priority
        {
            get
            {
                return _priority;
            }
            set
            {
                if (value != _priority)
                    _priority = value;
            }
        }


        private List<GameItem> _games;
        /// <summary>
        /// Each GameItem carries a game and its priority; GamesList orders them by that priority.
        /// </summary>
        [DataMember(Name="games")]
        public List<GameItem> Games
        {
            get
            {
                return _games;
            }
            set
            {
                    _games = value;
            }
        }
    }
}
