/*
 * Data contract for a settings response that maps the "IV" and "key" strings and a "buttons" list
 * of Category entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace UserPlugins.Radio.Models
{
    [DataContract]
    public class RadioGetSettingsResponse
    {
        [DataMember(Name = "IV")]
        public string Iv { get; set; }

        [DataMember(Name = "key")]
        public string Key { get; set; }

        [DataMember(Name = "buttons")]
        public List<Category> Buttons { get; set; }
    }
}
