/*
 * Item priority whose Item is serialized under the "radioItem" field name.
 */
using System.Runtime.Serialization;
using PanaceaLib;

namespace UserPlugins.Radio.Models
{
    [DataContract]
    public class RadioPriority : ItemPriority
    {
        [DataMember(Name = "radioItem")]
        public override ServerItem Item { get; set; }
    }
}
