/*
 * Data contract for a server group item that also carries a link read from the "url" field.
 */
using System.Runtime.Serialization;
using PanaceaLib;

namespace UserPlugins.Radio.Models
{
    [DataContract]
    public class Category : ServerGroupItem
    {
        [DataMember(Name = "url")]
        public string Url { get; set; }
    }
}
