/*
 * Data contract for a settings response, mapping serialized camelCase member names to the tab
 * limit, browser engine name, and URL black and white lists.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace UserPlugins.WebBrowserCef.Models
{
    [DataContract]
    public class GetSettingsResponse
    {
        [DataMember(Name = "tabLimit")]
        public int TabLimit { get; set; }

        [DataMember(Name = "browserEngine")]
        public string BrowserEngine { get; set; }

        [DataMember(Name = "urlBlackList")]
        public List<string> BlackList { get; set; }

        [DataMember(Name = "urlWhiteList")]
        public List<string> WhiteList { get; set; }
    }
}
