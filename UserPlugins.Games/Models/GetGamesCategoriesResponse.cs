/*
 * Response shape for the category list: Games wraps gameCategories, which GamesList casts to
 * ServerGroupItem for its lazy tab control.
 */
namespace UserPlugins.Games.Models
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using PanaceaLib;
    using PanaceaLib.Multilinguality;


    [DataContract]
    public class GetGamesCategoriesResponse
    {
        [DataMember(Name="Games")]
        public GameCategoryWrapper GamesCollection { get; set; }
    }


    [DataContract]
    public class GameCategoryWrapper
    {
        [DataMember(Name="gameCategories")]
        public List<GamesCategory> GameCategories { get; set;}
    }

}
