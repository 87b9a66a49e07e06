/*
 * Holds the service's connection and runtime values and saves them to, or loads them from, an XML
 * file. WriteXml writes each property as a child element of a root settings element. ReadFromXml
 * tracks the most recent element name and passes each text node under it to SetValue. SetValue
 * maps that name to a property and parses the numeric ones, so a saved file loads back because the
 * written element names match SetValue's case labels. The static ChangeXmlValue does not use these
 * properties: it edits attribute values in any XML file found by an XPath query.
 */
using System;
using System.Linq;
using System.Xml;
using System.IO;


namespace SettingsManager
{
    public class Settings
    {
        public String ServiceServerIp { get; set; }
        public Int32 ServicePort { get; set; }

        public string PostServerIp
        {
            get;
            set;
        }
        public int PostServerPort
        {
            get;
            set;
        }
        public string PostServerUrl
        {
            get;
            set;
        }

        public Int32 ProcessPollInterval { get; set; }

        public Int32 TalleraLocalPort { get; set; }

        public Int32 TcpBufferSize { get; set; }

        public string ScriptsFolder
        {
            get;
            set;
        }
        public Int32 TelverixTimeoutSeconds { get; set; }

        public string UsbPorts
        {
            get;
            set;
        }

        /// <summary>
        /// Sets all values dynamically based on element name (string)
        /// Used when reading in settings from file
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetValue(String name, String value)
        {
            // Names with no matching case, such as the root "settings", fall through and change
            // nothing. Numeric cases use Convert.ToInt32, which throws FormatException on
            // non-numeric text and OverflowException outside the Int32 range, so one bad value
            // stops ReadFromXml partway through.
            switch (name)
            {
                case "ServiceServerIp":
                    ServiceServerIp = value;
                    break;

                case "ServicePort":
                    ServicePort = Convert.ToInt32(value);
                    break;

                case "PostServerIp":
                    PostServerIp = value;
                    break;

                case "PostServerPort":
                    PostServerPort = Convert.ToInt32(value);
                    break;

                case "PostServerUrl":
                    PostServerUrl = value;
                    break;
                                        
                case "ProcessPollInterval":
                    ProcessPollInterval = Convert.ToInt32(value);
                    break;

                case "TalleraLocalPort":
                    TalleraLocalPort = Convert.ToInt32(value);
                    break;

                case "TcpBufferSize":
                    TcpBufferSize = Convert.ToInt32(value);
                    break;

                case "ScriptsFolder":
                    ScriptsFolder = value;
                    break;

                case "TelverixTimeoutSeconds":
                    TelverixTimeoutSeconds = Convert.ToInt32(value);
                    break;

                case "UsbPorts":
                    UsbPorts = value;
                    break;

            }

        }


        /// <summary>
        /// Serializes object to a .xml file
        /// </summary>
        /// <param name="filePath"></param>
        public void WriteXml(String filePath)
        {
            // FileMode.Create truncates an existing file, so an exception during writing can leave
            // it partly written.
            var xws = new XmlWriterSettings() { Async = true, Indent = true, IndentChars = "    " };
            using (var fs = File.Open(filePath, FileMode.Create))
            {
                using (var xw = XmlWriter.Create(fs, xws))
                {
                    xw.WriteStartElement("settings");                     
                        xw.WriteStartElement("ServiceServerIp");
                        // A null string property makes WriteString write nothing, which gives an
                        // empty element. ReadFromXml skips an empty element, so the property keeps
                        // whatever value it had before loading.
                        xw.WriteString(this.ServiceServerIp);
                        xw.WriteEndElement();

                        xw.WriteStartElement("ServicePort");
                        // Integers are written with ToString and parsed back with Convert.ToInt32.
                        // For example, ServicePort 8080 becomes <ServicePort>8080</ServicePort>.
                        xw.WriteString(this.ServicePort.ToString());
                        xw.WriteEndElement();

                        xw.WriteStartElement("PostServerIp");
                        xw.WriteString(this.PostServerIp);
                        xw.WriteEndElement();

                        xw.WriteStartElement("PostServerPort");
                        xw.WriteString(this.PostServerPort.ToString());
                        xw.WriteEndElement();

                        xw.WriteStartElement("PostServerUrl");
                        xw.WriteString(this.PostServerUrl);
                        xw.WriteEndElement();
                                                
                        xw.WriteStartElement("ProcessPollInterval");
                        xw.WriteString(this.ProcessPollInterval.ToString());
                        xw.WriteEndElement();

                        xw.WriteStartElement("TalleraLocalPort");
                        xw.WriteString(this.TalleraLocalPort.ToString());
                        xw.WriteEndElement();

                        xw.WriteStartElement("TcpBufferSize");
                        xw.WriteString(this.TcpBufferSize.ToString());
                        xw.WriteEndElement();

                        // An unset ScriptsFolder or UsbPorts is written as an empty element.
                        xw.WriteStartElement("ScriptsFolder");
                        xw.WriteString(this.ScriptsFolder);
                        xw.WriteEndElement();

                        xw.WriteStartElement("TelverixTimeoutSeconds");
                        xw.WriteString(this.TelverixTimeoutSeconds.ToString());
                        xw.WriteEndElement();

                        xw.WriteStartElement("UsbPorts");
                        xw.WriteString(this.UsbPorts);
                        xw.WriteEndElement();

                    // Closes the root settings element opened before the children.
                    xw.WriteEndElement();
                    xw.Flush();
                    xw.Close();
                }
                fs.Close();
            }

        }

        /// <summary>
        /// Reads .xml file and sets values dynamically based on element name
        /// </summary>
        /// <param name="path"></param>
        public void ReadFromXml(String path)
        {
            // The whole file is read into memory first, and the reader then parses the string.
            var xml = System.IO.File.ReadAllText(path);
            
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                string nodeName = "";
                while (reader.Read())
                {
                    // Whitespace between elements arrives as a Whitespace node, and CDATA as a
                    // CDATA node. Neither is handled here, so only plain Text nodes reach
                    // SetValue.
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // nodeName keeps the last start tag. For
                            // <ServicePort>8080</ServicePort>, the Element sets "ServicePort" and
                            // the following Text calls SetValue("ServicePort", "8080"), giving
                            // ServicePort 8080. If an element appears more than once, the later
                            // one wins.
                            nodeName = reader.Name;
                            break;
                        case XmlNodeType.Text:
                            SetValue(nodeName, reader.Value);
                            break;
                        case XmlNodeType.Attribute:
                        case XmlNodeType.XmlDeclaration:
                        case XmlNodeType.ProcessingInstruction:
                        case XmlNodeType.Comment:
                        case XmlNodeType.EndElement:
                        case XmlNodeType.EndEntity:
                            break;                            
                    }
                }
            }

        }

        public static void ChangeXmlValue(string path, string xmlNodePath, string attrName, string attrNameValue, string valueAttrName, string newValue)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver keeps the load from fetching external resources such as DTDs or
            // entities.
            doc.XmlResolver = null;
            doc.Load(path);
            // xmlNodePath is an XPath expression; an empty result leaves the document unchanged.
            XmlNodeList nodes = doc.SelectNodes(xmlNodePath);
            bool found = false;
            // For example, with attrName "key", attrNameValue "Port", valueAttrName "value" and
            // newValue "90", the node <add key="Port" value="80"/> becomes value="90". Every node
            // the XPath selects is handled this way.
            foreach (XmlNode xn in nodes)
            {
                // Resetting found for each node keeps a match on one node from affecting the next
                // node's attributes.
                found = false;
                foreach (XmlAttribute at in xn.Attributes)
                {
                    // Attributes are checked in document order, so the attribute named valueAttrName
                    // is changed only when it comes after the one matching attrName and
                    // attrNameValue.
                    if (at.Name.Equals(attrName) && at.Value.Equals(attrNameValue))
                    {
                        // Moves on to the next attribute, because the matching attribute is never
                        // the one whose value gets changed.
                        found = true;
                        continue;
                    }
                    if (found && at.Name.Equals(valueAttrName))
                    {
                        // Only the first valueAttrName after a match is changed; the break then
                        // ends the scan of this node.
                        found = false;
                        at.Value = newValue;
                        break;
                    }
                }
            }
            // The file is saved even if nothing changed, so the loaded document overwrites it
            // either way.
            doc.Save(path);
        }
    }
}
