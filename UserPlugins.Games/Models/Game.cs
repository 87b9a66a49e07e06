/*
 * Data contracts for one game from the server. Game adds a description, type, data URL, tile color
 * and rating to ServerItem. DataUrl holds a typed URL, and GameItem pairs a game with its priority
 * inside a category. Setters store a value only when it differs and raise no change notification.
 */
namespace UserPlugins.Games.Models
{
    using System.Runtime.Serialization;
    using System.Windows.Media;
    using System.ComponentModel;
    using PanaceaLib;
    using PanaceaLib.Implementations.ServerCommunication;
    using PanaceaLib.Multilinguality;

    [DataContract]
    public class Game : ServerItem
    {

        /// <summary>
        /// Marked translatable through IsTranslatable.
        /// </summary>
        [DataMember(Name = "description")]
        [IsTranslatable(72)]
        public string Description { get; set; }



        private string _gameType;
        /// <summary>
        /// GamesPage.OpenItem acts only on the exact, case-sensitive values Flash and External.
        /// </summary>
        [DataMember(Name = "gameType")]
        public string GameType
        {
            get
            {
                return this._gameType;
            }
            set
            {
                if (value != this._gameType)
                {
                    this._gameType = value;
                }
            }
        }


        private DataUrl _dataUrl;

        /// <summary>
        /// Its Url is opened in the web view for Flash games and run as a local executable for
        /// External ones.
        /// </summary>
        [DataMember(Name = "dataUrl")]
        public DataUrl DataUrl
        {
            get
            {
                return this._dataUrl;
            }
            set
            {
                if (value != this._dataUrl)
                {
                    this._dataUrl = value;
                }
            }
        }


        private Color _tileColor;
        /// <summary>
        /// WPF Color, filled from the tileColor member.
        /// </summary>
        [DataMember(Name = "tileColor")]
        public Color TileColor
        {
            get
            {
                return this._tileColor;
            }
            set
            {
                if (value != this._tileColor)
                {
                    this._tileColor = value;
                }
            }
        }

        private int _rating;
        [DataMember(Name = "rating")]
        public int Rating
        {
            get { return _rating; }
            set
            {
                if (value != _rating)
                    _rating = value;
            }
        }
    }

    [DataContract]
    public class DataUrl
    {
        public DataUrl()
        {
        }

        public DataUrl(string dataType, string url)
        {
            this.DataType = dataType;
            this.Url = url;
        }
        [DataMember(Name = "dataType")]
        public string DataType { get; set; }

        private string _url;

        [DataMember(Name = "url")]
        public string Url
        {
            get
            {
                return this._url;
            }
            set
            {
                if (value != this._url)
                {
                    // Each new value is passed through RelativeToAbsoluteFromServer before it is
                    // stored. Both deserialization and the two-argument constructor therefore need
                    // Host.HospitalServer to be a ServerCommunicator, or this line throws.
                    this._url = ((ServerCommunicator)Host.HospitalServer).RelativeToAbsoluteFromServer(value);
                }
            }
        }
    }


    [DataContract]
    public class GameItem
    {
        public GameItem()
        {
            // Starts with an empty Game rather than null when built directly.
            this.Game = new Game();
        }

        public GameItem(Game game, int priority)
        {
            this.Game = game;
            this.Priority = priority;
        }
        [DataMember(Name = "game")]
        public Game Game { get; set; }

        /// <summary>
        /// Sort key for GamesList, lower values first.
        /// </summary>
        [DataMember(Name = "priority")]
        public int Priority { get; set; }


    }
}
