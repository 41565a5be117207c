/*
 * Defines the data contract types that the device's service data is read into and written from.
 * These cover settings, gas and diagnostic channel readings, logical channel maps, the clock,
 * system information and status, services, processes, components, pump and solenoid state, and
 * file transfer and listing. Each list type is a List<T> marked CollectionDataContract, so its
 * items serialize as repeated elements under one named wrapper. Most types are plain property
 * bags. The exceptions are DeviceSetting, which can format and clone itself, LogicalChannel, which
 * turns its string readings into doubles once deserialization finishes, and LogicalChannels, which
 * offers lookups by channel number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Runtime.Serialization;
using System.ServiceModel.Web;

namespace Peldarix.GA5K.Comms
{
    /// <summary>
    /// A single device setting, allowing multiple data types.
    /// </summary>
    [DataContractAttribute(Name = "item", Namespace = "")]
    public class DeviceSetting : ICloneable
    {
        /// <summary>
        /// Category name, which must accompany this 'setting'.
        /// </summary>
        /// <remarks>
        /// This is used as part of the device key/value dictionary
        /// </remarks>
        [DataMember(Name = "Category", Order = 0)]
        public string Category
        {
            get;
            set;
        }

        /// <summary>
        /// The name of this setting
        /// </summary>
        /// <remarks>
        /// This is used as part of the device Key/Value dictionary
        /// </remarks>
        [DataMember(Name = "Name", Order = 1)]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Type of this data item (as outlined in the User Guide!)
        /// </summary>
        [DataMember(Name = "DataType", Order = 2)]
        public Byte DataType
        {
            get;
            set;
        }

        /// <summary>
        /// Returned setting (Data type 0x01)
        /// </summary>
        [DataMember(Name = "StringValue", Order = 3, IsRequired = false)]
        public string StringValue
        {
            get;
            set;
        }

        /// <summary>
        /// Returned setting (Data type 0x02, 0x03)
        /// </summary>
        [DataMember(Name = "NumberValue", Order = 3, IsRequired = false)]
        public Double? NumberValue
        {
            // StringValue and NumberValue both use Order 3. The serializer orders members by Order
            // and then by name, so NumberValue comes before StringValue on the wire.
            get;
            set;
        }

        /// <summary>
        /// Clones this settings item into a new object
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Every property is a string, byte or Double?, so copying each one by value gives a
            // copy that shares no mutable state with the source.
            return new DeviceSetting
                       {
                           Category = Category,
                           Name = Name, NumberValue = NumberValue,
                           StringValue = StringValue,
                           DataType = DataType
                       };
        }

        /// <summary>
        /// Renders 'Category/Name (DataType)=Value'
        /// </summary>
        /// <returns>A string as above</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // The prefix is written for every DataType. A type other than 0x01 to 0x03 matches no
            // case and leaves the value empty, e.g. Category "net", Name "ip", DataType 7 renders
            // "net/ip (7)=".
            sb.AppendFormat("{0}/{1} ({2})=", Category, Name, DataType);
            switch (DataType)
            {
                case 0x01:
                    sb.Append(StringValue);
                    break;
                case 0x02:
                    // NumberValue is nullable, and ToString on an empty Nullable gives an empty
                    // string, so a missing number renders nothing after '='.
                    sb.Append(NumberValue.ToString());
                    break;
                case 0x03:
                    // Type 0x03 treats NumberValue as seconds after 1970-01-01, with no time-zone
                    // conversion. For example, 86400 gives "19700102 00:00:00".
                    DateTime baseTime = new DateTime(1970, 1, 1);

                    // GetValueOrDefault turns a missing value into 0, so a null timestamp prints
                    // as the base date "19700101 00:00:00" instead of failing.
                    var date = baseTime.AddSeconds(NumberValue.GetValueOrDefault());

                    sb.Append(date.ToString("yyyyMMdd HH:mm:ss"));
                    break;
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// A collection of device settings
    /// </summary>
    [CollectionDataContract(Name = "items", Namespace = "")]
    public class DeviceSettings : List<DeviceSetting>
    {
    }

    /// <summary>
    /// Pairs a channel identifier with one GasReading, and serializes as a "channel" element
    /// holding "id" then "reading".
    /// </summary>
    [DataContractAttribute(Name = "channel", Namespace = "")]
    public class GasChannel
    {
        [DataMember(Name="id", Order=0)]
        public string Id
        {
            get;
            set;
        }

        [DataMember(Name="reading", Order=1)]
        public GasReading Reading
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Optional members filt, lin and linz that are absent from the input stay at the double
    /// default of 0. So 0 here may mean "not sent" as well as a true zero reading.
    /// </summary>
    [DataContractAttribute(Name = "reading", Namespace = "")]
    public class GasReading
    {
        [DataMember(Name = "status", Order = 0)]
        public int Status
        {
            get;
            set;
        }

        [DataMember(Name = "raw", Order = 1)]
        public double Raw
        {
            get;
            set;
        }

        [DataMember(Name="filt", Order=2, IsRequired=false)]
        public double Filtered
        {
            get;
            set;
        }

        [DataMember(Name = "lin", Order = 3, IsRequired = false)]
        public double Lin
        {
            get;
            set;
        }

        [DataMember(Name = "linz", Order = 4, IsRequired = false)]
        public double Linz
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Holds the GasChannel items under a "channels" wrapper element.
    /// </summary>
    [CollectionDataContract(Name = "channels", Namespace = "")]
    public class GasChannels : List<GasChannel>
    { 
    }



    /// <summary>
    /// Describes one diagnostics channel by its ID, short and long names, unit of measure and the
    /// ADC channel it reads from.
    /// </summary>
    [DataContractAttribute(Name = "channel", Namespace = "")]
    public class DiagnosticsChannel
    {
        [DataMember(Name = "ChannelID", Order = 0)]
        public string ChannelId
        {
            get;
            set;
        }

        [DataMember(Name= "ShortName", Order=1, IsRequired=false)]
        public string ShortName
        {
            get;
            set;
        }

        [DataMember(Name= "LongName", Order=2, IsRequired=false)]
        public string LongName
        {
            get;
            set;
        }

        [DataMember(Name="UoM", Order=3, IsRequired=false)]
        public string UOM
        {
            get;
            set;
        }

        [DataMember(Name = "ADCChannel", Order = 4, IsRequired = false)]
        public int ADCChannel
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Holds the DiagnosticsChannel items under a "channels" wrapper, the same wrapper name
    /// GasChannels uses.
    /// </summary>
    [CollectionDataContract(Name = "channels", Namespace = "")]
    public class DiagnosticsChannels : List<DiagnosticsChannel>
    { }

    /// <summary>
    /// Maps one logical channel number to its database and A-to-D channel numbers, and carries the
    /// latest ADC, filtered and linearised readings plus status bytes.
    /// </summary>
    [DataContractAttribute(Name = "logchannel", Namespace = "")]
    public class LogicalChannel
    {
        [DataMember(Name = "LogChannelNo", Order = 0)]
        public int LogicalChannelNo
        {
            get;
            set;
        }

        [DataMember(Name = "DBChannelNo", Order = 1, IsRequired = false)]
        public int DBChannelNo
        {
            get;
            set;
        }

        [DataMember(Name = "AtoD", Order=2, IsRequired=false)]
        public int AtoDChannelNo
        {
            get;
            set;
        }

        [DataMember(Name="ShortName", Order=3, IsRequired=false)]
        public string ShortName
        {
            get;
            set;
        }

        [DataMember(Name = "Units", Order = 4, IsRequired = false)]
        public string Units
        {
            get;
            set;
        }

        [DataMember(Name = "ADC", Order = 5, IsRequired = false)]
        public double ADC
        {
            get;
            set;
        }

        [DataMember(Name="Filtered", Order=6, IsRequired=false)]
        public double Filtered
        {
            get;
            set;
        }

        /// <summary>
        /// The linearised value arrives as text. OnDeserialised parses it into Lin, so callers
        /// should read Lin, not this string.
        /// </summary>
        [DataMember(Name="Lin", Order=7, IsRequired=false)]
        public string LinStr
        {
            get;
            set;
        }

        /// <summary>
        /// This member is private but still serialized, because DataMember applies to non-public
        /// members. It is read only by OnDeserialised, which fills LinZ from it.
        /// </summary>
        [DataMember(Name="LinZ", Order=8, IsRequired=false)]
        private string LinZStr
        {
            get;
            set;
        }

        [DataMember(Name="Status", Order=9, IsRequired=false)]
        public Byte Status
        {
            get;
            set;
        }

        [DataMember(Name="SBStatus", Order=10, IsRequired=false)]
        public double SBStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Runs after all data members have been set, so both string fields are available. Parsing
        /// uses invariant culture and Float style, so "1.5e3" becomes 1500 and "12.5" reads the
        /// same on any machine locale.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialised(System.Runtime.Serialization.StreamingContext sc)
        {
            Double val = Double.NaN;
            
            // TryParse sets its out value to 0 when it fails, so the explicit reset to NaN is what
            // makes a null, empty or malformed string read as NaN and not as a false zero.
            if (!Double.TryParse(LinZStr, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val)) val = Double.NaN; //Convert string back to datatype Double
            LinZ = val;

            val = Double.NaN;
            if (!Double.TryParse(LinStr, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val)) val = Double.NaN; //Convert string back to datatype Double
            Lin = val;
        }

        /// <summary>
        /// Lin and LinZ carry no DataMember, so they are never serialized. They get values only
        /// from OnDeserialised or a direct assignment.
        /// </summary>
        public double Lin
        {
            get;
            set;
        }

        public double LinZ
        {
            get;
            set;
        }
    }

    [CollectionDataContract(Name="logchannels", Namespace="")]
    public class LogicalChannels : List<LogicalChannel> {

        /// <summary>
        /// Scans in list order and returns the first channel whose AtoDChannelNo matches, or null.
        /// With duplicate numbers, later entries are never returned.
        /// </summary>
        public LogicalChannel GetByADC(int adc)
        {
            foreach (LogicalChannel thisItem in this)
            {
                if (thisItem.AtoDChannelNo == adc)
                {
                    return thisItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Same first-match linear scan as GetByADC, keyed on LogicalChannelNo and returning null
        /// when nothing matches.
        /// </summary>
        public LogicalChannel GetByLogicalChannel(int logicalChannel)
        {
            foreach (LogicalChannel thisItem in this)
            {
                if (thisItem.LogicalChannelNo == logicalChannel)
                {
                    return thisItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Same first-match linear scan, keyed on DBChannelNo. Unset channels deserialize with 0,
        /// so a lookup for 0 can match a channel that simply omitted this member.
        /// </summary>
        public LogicalChannel GetByDBChannel(int dbChannel)
        {
            foreach (LogicalChannel thisItem in this)
            {
                if (thisItem.DBChannelNo == dbChannel)
                {
                    return thisItem;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Holds the device clock as a single unparsed string in element "f".
    /// </summary>
    [DataContractAttribute(Name = "clock", Namespace = "")]
    public class Clock
    {
        [DataMember(Name="f", Order=0)]
        public string TimeString
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Carries the serial number, version text and component list, all optional, so any of them may
    /// be null after reading.
    /// </summary>
    [DataContractAttribute(Name = "system", Namespace = "")]
    public class SystemInformation
    {

        [DataMember(Name = "serialnumber", Order = 0, IsRequired = false)]
        public string SerialNumber
        {
            get;
            set;
        }

        [DataMember(Name="version", Order=1, IsRequired=false)]
        public string Version
        {
            get;
            set;
        }

        [DataMember(Name="components", Order=2, IsRequired=false)]
        public Components Components
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The dll, handle and state members all use Order 1, so they are written in name order after
    /// "id": dll, handle, state.
    /// </summary>
    [DataContractAttribute(Name = "service", Namespace="")]
    public class Service
    {
        [DataMember(Name="id", Order=0, IsRequired=false)]
        public string ID
        {
            get;
            set;
        }

        [DataMember(Name="dll", Order=1, IsRequired=false)]
        public string DllName
        {
            get;
            set;
        }

        [DataMember(Name="handle", Order=1, IsRequired=false)]
        public string Handle
        {
            get;
            set;
        }

        [DataMember(Name="state", Order=1, IsRequired=false)]
        public string State
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Holds the Service items under a "services" wrapper.
    /// </summary>
    [CollectionDataContract(Name="services", Namespace="")]
    public class Services : List<Service>
    {
        
    }

    /// <summary>
    /// PID is kept as a string, not a number, so it is passed through exactly as received.
    /// </summary>
    [DataContractAttribute(Name = "process", Namespace = "")]
    public class Process
    {
        [DataMember(Name = "pid", Order = 0, IsRequired = false)]
        public string PID
        {
            get;
            set;
        }

        [DataMember(Name = "file", Order = 1, IsRequired = false)]
        public string Filename
        {
            get;
            set;
        }

        /// <summary>
        /// Shares Order 1 with "file", so name ordering puts "file" before "threads". A missing
        /// thread count reads as 0.
        /// </summary>
        [DataMember(Name = "threads", Order = 1, IsRequired = false)]
        public int ThreadCount
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Holds the Process items under a "processes" wrapper.
    /// </summary>
    [CollectionDataContract(Name = "processes", Namespace = "")]
    public class Processes : List<Process>
    {
    }

    [DataContractAttribute(Name = "component", Namespace = "")]
    public class Component
    {
        [DataMember(Name = "name", Order = 0, IsRequired = false)]
        public string Name
        {
            get;
            set;
        }

        [DataMember(Name = "version", Order = 1, IsRequired = false)]
        public string Version
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Holds the Component name and version pairs found under SystemInformation's "components"
    /// member.
    /// </summary>
    [CollectionDataContract(Name = "components", Namespace = "")]
    public class Components : List<Component>
    {
        [DataMember(Name = "component", Order = 0, IsRequired = false)]
        public Component Component
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The pump state is a string inside a nested "pump" element. It is not interpreted here.
    /// </summary>
    [DataContractAttribute(Name = "pump", Namespace = "")]
    public class Pump
    {
        [DataMember(Name = "pump", Order = 0, IsRequired = false)]
        public string State
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The solenoid state is a string inside a nested "solenoid" element, passed through without
    /// interpretation.
    /// </summary>
    [DataContractAttribute(Name = "solenoid", Namespace = "")]
    public class Solenoid
    {
        [DataMember(Name = "solenoid", Order = 0, IsRequired = false)]
        public string State
        {
            get;
            set;
        }
    }

    /// <summary>
    /// File transfer service
    /// </summary>
    [DataContractAttribute()]
    public class FileTransfer
    {
        /// <summary>
        /// Name of file to transfer
        /// </summary>
        [DataMember()]
        public string FileName;

        /// <summary>
        /// name of path to export 
        /// </summary>
        [DataMember()]
        public string FilePath;

        /// <summary>
        /// BASE64 encoded image file
        /// </summary>
        [DataMember()]
        public string FileContent;

        /// <summary>
        /// The file operation (get/put/delete/start)
        /// </summary>
        [DataMember()]
        public string FileOp;

        /// <summary>
        /// Who initiated this request (device/client)
        /// </summary>
        [DataMember()]
        public string FileFrom;
    }

    /// <summary>
    /// Content is a byte array, which the data contract serializer writes as base64 text inside the
    /// "data" element.
    /// </summary>
    [DataContractAttribute(Name = "filecontent", Namespace = "")]
    public class FileContent
    {
        [DataMember(Name = "filename", Order = 0)]
        public string Filename
        {
            get;
            set;
        }

        [DataMember(Name = "data", Order = 1, IsRequired = false)]
        public byte[] Content
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The attr, modified, created and size members all use Order 1, so after "name" they are
    /// written alphabetically: attr, created, modified, size. The timestamps stay as strings.
    /// </summary>
    [DataContractAttribute(Name = "file", Namespace="")]
    public class FileEntry
    {
        [DataMember(Name = "name", Order = 0)]
        public string Name
        {
            get;
            set;
        }

        [DataMember(Name = "attr", Order = 1, IsRequired = false)]
        public string Attr
        {
            get;
            set;
        }

        [DataMember(Name = "modified", Order = 1, IsRequired = false)]
        public string Modified
        {
            get;
            set;
        }

        [DataMember(Name = "created", Order=1, IsRequired=false)]
        public string Created
        {
            get;
            set;
        }

        [DataMember(Name="size", Order=1, IsRequired=false)]
        public long Size
        {
            get;
            set;
        }

        /// <summary>
        /// For example, name "log.txt", size 1024 and modified "x" give "log.txt(1024) - x".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}({1}) - {2}", Name, Size, Modified);
        }
    }

    /// <summary>
    /// Holds the FileEntry items under a "files" wrapper.
    /// </summary>
    [CollectionDataContract(Name="files", Namespace="")]
    public class Files : List<FileEntry>
    {

    }

    /// <summary>
    /// Uses the same "system" contract name as SystemInformation but a different member set: serial
    /// number, model code, model name and system version. All of them are optional.
    /// </summary>
    [DataContractAttribute(Name = "system", Namespace = "")]
    public class Status
    {

        [DataMember(Name = "serialnumber", Order = 0, IsRequired = false)]
        public string SerialNumber
        {
            get;
            set;
        }

        [DataMember(Name = "modelcode", Order = 1, IsRequired = false)]
        public string ModelCode
        {
            get;
            set;
        }

        [DataMember(Name = "model", Order = 2, IsRequired = false)]
        public string ModelName
        {
            get;
            set;
        }

        [DataMember(Name = "systemversion", Order = 3, IsRequired = false)]
        public string Version
        {
            get;
            set;
        }
    }
}
