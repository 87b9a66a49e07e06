/*
 * Takes a one-time snapshot of the machine's hardware through WMI. All queries run in the
 * constructor and produce two lists: readable text lines, and network adapter name/MAC pairs. Each
 * section adds a header line, then one tab-indented line per object the query returns. Most
 * sections reuse a single searcher whose Query is replaced before each Get call. The properties
 * hand back the stored lists, so hardware changes after construction are never seen.
 */
using System;
using System.Collections.Generic;
using System.Management;


namespace Melvorix.Hardware
{
    public class WmiHardwareInfo
    {
        /// <summary>
        /// Read-only pair of adapter name and MAC address; the MAC may be null when WMI reports
        /// none.
        /// </summary>
        public struct NetworkAdapters
        {
            private String _name;
            private String _mac;

            public NetworkAdapters(String name, String mac)
            {
                _name = name;
                _mac = mac;
            }

            public String Name
            {
                get { return _name; }
            }
            public String MacAddress
            {
                get { return _mac; }
            }
        }


        
        /// <summary>
        /// Prefix for detail lines, so they sit indented under their section header.
        /// </summary>
        private const char _spacing = '\t';

        ManagementObjectSearcher _objectSearcher;
        string _queryString;
        List<string> _hwInfoList;
        List<NetworkAdapters> _networkAdaptersList;

        /// <summary>
        /// The query order fixes the section order in the text list: system, processor, memory,
        /// video, audio, disks, network, operating system.
        /// </summary>
        public WmiHardwareInfo()
        {
            _hwInfoList = new List<string>();
            _networkAdaptersList = new List<NetworkAdapters>();

            _objectSearcher = new ManagementObjectSearcher();
            _queryString = "select * from Win32_ComputerSystem";

            _objectSearcher.Query = new ObjectQuery(_queryString);

            foreach (ManagementObject WmiObject in _objectSearcher.Get())
            {
                _hwInfoList.Add("Manufacturer: " + WmiObject.GetPropertyValue("Manufacturer").ToString());
                _hwInfoList.Add("Board Model: " + WmiObject.GetPropertyValue("Model").ToString());
            }

            _queryString = "select * from Win32_Processor";
            _objectSearcher.Query = new ObjectQuery(_queryString);
            _hwInfoList.Add("Processor:");
            foreach (ManagementObject WmiObject in _objectSearcher.Get())
            {
                _hwInfoList.Add(_spacing + WmiObject.GetPropertyValue("Name").ToString());
            }

            _queryString = "select * from Win32_PhysicalMemory";
            _objectSearcher.Query = new ObjectQuery(_queryString);

            _hwInfoList.Add("Memory:");
            foreach (ManagementObject WmiObject in _objectSearcher.Get())
            {
                string capacity = WmiObject.GetPropertyValue("Capacity").ToString();

                // WMI reports Capacity in bytes; two divisions by 1024 give whole megabytes, e.g.
                // 4294967296 becomes 4096. A value that does not parse is reported as 0 MB.
                UInt64 memamount;
                if (UInt64.TryParse(capacity, out memamount))
                {
                    memamount = memamount / 1024 / 1024;
                }
                else
                {
                    memamount = 0;
                }

                _hwInfoList.Add(_spacing + memamount.ToString() + " MB of RAM in " + WmiObject.GetPropertyValue("BankLabel").ToString());
            }
            
            _queryString = "select * from Win32_DisplayControllerConfiguration";
            _objectSearcher.Query = new ObjectQuery(_queryString);
            _hwInfoList.Add("Video");

            // Video rows come from their own searcher on root\CIMV2 querying
            // Win32_VideoController. Indexer values are concatenated directly, so a null property
            // prints as empty text rather than failing.
            ManagementScope videoScope = new ManagementScope(@"root\CIMV2");
            ObjectQuery videoQuery = new ObjectQuery("select * from Win32_VideoController");
            ManagementObjectSearcher videoSearcher = new ManagementObjectSearcher(videoScope, videoQuery);          

            foreach (ManagementObject WmiObject in videoSearcher.Get())
            {
                _hwInfoList.Add(_spacing + "Display Settings: " + WmiObject["CurrentHorizontalResolution"] + " by " + 
                                        WmiObject["CurrentVerticalResolution"] + " pixels, " + WmiObject["CurrentBitsPerPixel"] +
                                        " bit, " + WmiObject["CurrentRefreshRate"] + " Hertz");

                _hwInfoList.Add(_spacing.ToString() + WmiObject["Name"] + ", Driver Version: " + WmiObject["DriverVersion"]);
            }  

            _queryString = "select * from Win32_SoundDevice";
            _objectSearcher.Query = new ObjectQuery(_queryString);

            _hwInfoList.Add("Audio:");
            foreach (ManagementObject WmiObject in _objectSearcher.Get())
            {
                _hwInfoList.Add(_spacing + WmiObject.GetPropertyValue("Manufacturer").ToString() + " " +
                    WmiObject.GetPropertyValue("Name").ToString());
            }

            _queryString = "select * from Win32_DiskDrive";
            _objectSearcher.Query = new ObjectQuery(_queryString);

            _hwInfoList.Add("Disk Drives:");
            foreach (ManagementObject WmiObject in _objectSearcher.Get())
            {
                // Size can be null, in which case value stays null and TryParse fails, giving 0
                // MB. Otherwise the bytes are truncated to megabytes, e.g. 500107862016 becomes
                // 476940.
                String value = null;
                if (WmiObject.GetPropertyValue("Size") != null)
                {
                    value = WmiObject.GetPropertyValue("Size").ToString();
                }

                Int64 size = 0;
                if (Int64.TryParse(value, out size))
                {
                    size = size / 1024 / 1024;
                }
                else
                {
                    size = 0;
                }

                _hwInfoList.Add(_spacing + WmiObject.GetPropertyValue("Caption").ToString() + ", " + size.ToString() + " MB");
            }

            // The WQL filter drops adapters that have no PNPDeviceID, which lets the ToString call
            // below run on a non-null value.
            _queryString = "select * from Win32_NetworkAdapter where PNPDeviceID is not NULL";
            _objectSearcher.Query = new ObjectQuery(_queryString);

            _hwInfoList.Add("Network:");
            foreach (ManagementObject WmiObject in _objectSearcher.Get())
            {
                // Skips adapters whose device ID starts with ROOT, compared without regard to
                // case; only the remaining adapters go into both lists.
                if (WmiObject.GetPropertyValue("PNPDeviceID").ToString().StartsWith("ROOT", StringComparison.OrdinalIgnoreCase) == false)
                {
                    // The "as" cast yields null when MACAddress is absent, so the text line ends
                    // after the label and the struct stores null.
                    String value = WmiObject.GetPropertyValue("MACAddress") as String;

                    _hwInfoList.Add(_spacing + WmiObject.GetPropertyValue("Name").ToString() + ", MAC Address: " + value);

                    _networkAdaptersList.Add(new NetworkAdapters(WmiObject.GetPropertyValue("Name").ToString(), value));
                }
            }


            _queryString = "select * from Win32_OperatingSystem";
            _objectSearcher.Query = new ObjectQuery(_queryString);

            _hwInfoList.Add("Operating System:");
            foreach (ManagementObject WmiObject in _objectSearcher.Get())
            {
                // CSDVersion is concatenated without ToString, so an empty service pack value adds
                // nothing instead of throwing.
                _hwInfoList.Add(_spacing + WmiObject.GetPropertyValue("Caption").ToString() + ' ' +
                    WmiObject.GetPropertyValue("CSDVersion") + ", Version: " +
                    WmiObject.GetPropertyValue("Version").ToString());
            }
        }

        public List<string> HardWareInfo
        {
            // Returns the stored list itself, so any change a caller makes alters what later
            // callers see.
            get { return _hwInfoList; }
        }

        public List<NetworkAdapters> NetworkAdaptersInfo
        {
            get
            {
                // Returns null rather than an empty list when no adapter was found, so callers
                // must check for null before enumerating.
                if (_networkAdaptersList != null && _networkAdaptersList.Count > 0)
                    return _networkAdaptersList;

                return null;
            }
        }
    }
}
