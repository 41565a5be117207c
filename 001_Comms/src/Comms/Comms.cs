/*
 * Defines the XML data contracts for a GA5K device's REST replies (installed apps, event log,
 * storage, SQL rows) and a client wrapper, GA5KService, that forwards each call to an IGA5KService
 * proxy. Callers get that proxy in through the constructor and then call the wrapper methods in
 * any order; each one issues a single request and hands back the deserialized contract. Several
 * contracts keep raw wire values (hex version strings, a compact date string, Unix seconds) and
 * expose decoded properties beside them. IOHelper is a separate file logger that appends lines,
 * reads them back and formats exceptions into the same file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;
using System.Globalization;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.Runtime.Serialization;
using UPNPLib;
using System.Diagnostics;

namespace Peldarix.GA5K.Comms
{
    #region Apps

    /// <summary>
    /// Maps one &lt;app&gt; element with no XML namespace; only members marked DataMember are read
    /// from the XML, and the other properties are computed from them.
    /// </summary>
    [DataContract(Name = "app", Namespace = "")]
    public class App
    {
        [DataMember(Name = "path", Order = 0)]
        public string Path { get; set; }

        /// <summary>
        /// Shares Order 1 with ProductVersionNumber; DataContractSerializer sorts members with
        /// equal Order alphabetically, so "fileversion" is expected before "productversion".
        /// </summary>
        [DataMember(Name = "fileversion", Order = 1)]
        public string FileVersionNumber
        {
            get;
            set;
        }

        [DataMember(Name = "productversion", Order = 1)]
        public string ProductVersionNumber
        {
            get;
            set;
        }

        public string FileVersion
        {
            get
            {
                string val = "V?";
                try
                {
                    // A string that is not hex, or has more than 16 hex digits, throws here; the
                    // empty catch then leaves the "V?" placeholder.
                    ulong ver = Convert.ToUInt64(FileVersionNumber, 16);

                    val = string.Format("V{0}.{1}.{2}.{3}", 
                        ver >> 48, 
                        ver >> 32 & 0xffff, 
                        ver >> 16 & 0xffff, 
                        ver & 0xffff);
                }
                catch { }
                return val;
            }
        }



        /// <summary>
        /// Same four-field decoding as FileVersion, applied to ProductVersionNumber, with the same
        /// "V?" fallback on a parse failure.
        /// </summary>
        public string ProductVersion
        {
            get
            {
                string val = "V?";
                try
                {
                    ulong ver = Convert.ToUInt64(ProductVersionNumber, 16);

                    val = string.Format("V{0}.{1}.{2}.{3}",
                        ver >> 48,
                        ver >> 32 & 0xffff,
                        ver >> 16 & 0xffff,
                        ver & 0xffff);
                }
                catch { }
                return val;
            }
        }

        /// <summary>
        /// DataMember works regardless of visibility, so this private raw string is still filled
        /// from the &lt;date&gt; element and read only through DateModified.
        /// </summary>
        [DataMember(Name = "date", Order = 5)]
        private string date { get; set; }

        /// <summary>
        /// Parses the raw date as eight digits of year, month and day, a literal T (escaped in the
        /// format), then six digits of hours, minutes and seconds, read with the invariant culture;
        /// anything else falls back to a fixed midnight value instead of throwing.
        /// </summary>
        public DateTime DateModified { get 
        {
            try
            {
                return DateTime.ParseExact(date, "yyyyMMdd\\THHmmss", System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                return new DateTime(2000, 1, 1, 0, 0, 0);
            }
             }  }
    }

    /// <summary>
    /// Root &lt;apps&gt; element whose children are &lt;app&gt; items, so the device's list
    /// deserializes straight into a List&lt;App&gt;.
    /// </summary>
    [CollectionDataContract(Name="apps", Namespace="")]
    public class Apps : List<App>
    {
    }

    #endregion

    #region Database

    /// <summary>
    /// Declares no data members, so each &lt;row&gt; deserializes as an empty object.
    /// </summary>
    [DataContract(Name = "row", Namespace = "")]
    public class SQLRow
    {

    }

    [DataContract(Name = "sql", Namespace = "")]
    public class SQLQuery
    {
        [DataMember(Name = "row")]
        public List<SQLRow> row;
    }

    [DataContract(Name = "event", Namespace = "")]
    public class EventItem
    {
        [DataMember(Name = "ID", Order = 0)]
        public uint ID { get; set; }

        /// <summary>
        /// Raw seconds since the Unix epoch; internal so callers use Time, while the serializer
        /// still fills it because of DataMember.
        /// </summary>
        [DataMember(Name = "TimeStamp", Order = 1)]
        internal Int64 TimeStamp { get; set; }

        [DataMember(Name = "EventID", Order = 2)]
        public UInt32 EventID { get; set; }

        [DataMember(Name = "Data", Order = 3)]
        public string Data { get; set; }

        /// <summary>
        /// Computed on each read from TimeStamp; a TimeStamp of 86400 yields exactly one day after
        /// the epoch start.
        /// </summary>
        public DateTime Time { get { return FromUnixTime(TimeStamp); } }

        private DateTime FromUnixTime(long seconds1970)
        {
            // The epoch value is built with DateTimeKind.Unspecified, so the result carries no UTC
            // or local marking.
            return new DateTime(1970, 1, 1).AddSeconds(seconds1970);
        }
    }

    

    /// <summary>
    /// Memory figures reported by the device; PageFileSizeBytes and AvailablePageFileBytes both use
    /// Order 4, so the alphabetical tie-break puts "availablepagefilebytes" first.
    /// </summary>
    [DataContract(Name = "ram", Namespace = "")]
    public class RAMStorage
    {
        [DataMember(Name = "load", Order = 1)]
        public int Load { get; set; }

        [DataMember(Name = "sizebytes", Order = 2)]
        public long SizeBytes { get; set; }

        [DataMember(Name = "availablebytes", Order = 3)]
        public long AvailableBytes { get; set; }

        [DataMember(Name = "pagefilesizebytes", Order = 4)]
        public long PageFileSizeBytes { get; set; }

        [DataMember(Name = "availablepagefilebytes", Order = 4)]
        public long AvailablePageFileBytes { get; set; }

        [DataMember(Name = "virtualsizebytes", Order = 5)]
        public long VirtualSizeBytes { get; set; }

        [DataMember(Name = "virtualavailablebytes", Order = 6)]
        public long VirtualAvailableBytes { get; set; }
    }

    [DataContract(Name = "partition", Namespace = "")]
    public class Partition
    {
        [DataMember(Name = "partitionname", Order = 1)]
        public string Name { get; set; }

        [DataMember(Name = "filesysname", Order = 2)]
        public string FileSystemDLL { get; set; }

        [DataMember(Name = "sectors", Order = 3)]
        public int Sectors { get; set; }

        [DataMember(Name = "type", Order = 4)]
        public int Type { get; set; }

        [DataMember(Name = "attributes", Order = 6)]
        public int Attributes { get; set; }
    }

    /// <summary>
    /// One flash store; TotalBytes and TotalFreeBytes arrive as reported values and are not
    /// computed here from the sector counts.
    /// </summary>
    [DataContract(Name = "store", Namespace = "")]
    public class FlashStorage
    {
        [DataMember(Name = "devicename", Order = 1)]
        public string DeviceName { get; set; }

        [DataMember(Name = "storename", Order = 2)]
        public string StoreName { get; set; }

        [DataMember(Name = "sectors", Order = 3)]
        public long Sectors { get; set; }

        [DataMember(Name = "bytespersector", Order = 4)]
        public long BytesPerSector { get; set; }

        [DataMember(Name = "freesectors", Order = 5)]
        public long FreeSectors { get; set; }

        [DataMember(Name = "totalbytes", Order = 6)]
        public long TotalBytes { get; set; }

        [DataMember(Name = "totalfreebytes", Order = 7)]
        public long TotalFreeBytes { get; set; }

        [DataMember(Name = "partitions", Order = 8)]
        public List<Partition> Partitions { get; set; }
    }

    /// <summary>
    /// Unlike Apps and EventLog it has no CollectionDataContract, so its item elements take their
    /// name from FlashStorage's contract ("store"), and its own element name comes from the "flash"
    /// member in Storage.
    /// </summary>
    public class FlashStorageList : List<FlashStorage>
    {
    }

    /// <summary>
    /// Root of the storage report returned by IGA5KService.GetStorage, combining the RAM figures
    /// with the flash store list.
    /// </summary>
    [DataContract(Name = "storage", Namespace = "")]
    public class Storage
    {
        [DataMember(Name = "ram", Order = 1)]
        public RAMStorage RAM { get; set; }

        [DataMember(Name = "flash", Order = 2)]
        public FlashStorageList Flash { get; set; }
    }

    /// <summary>
    /// Root &lt;events&gt; element holding &lt;event&gt; items, returned by GetEventLog.
    /// </summary>
    [CollectionDataContract(Name = "events", Namespace = "")]
    public class EventLog : List<EventItem>
    {
    }
    #endregion

    /// <summary>
    /// Thin client facade: each method calls the same-named operation on the held proxy, with a few
    /// adding enum-to-string conversion or error handling.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class GA5KService : WebChannelFactory<IGA5KService>
    {
        #region constants

        /// <summary>
        /// Byte virtual key codes meant for the virtualKeyCode argument of PressKey.
        /// </summary>
        public const byte
            // Virtual key code constants for use in SnapUI
            KEY_ENTER = 0x0d,
            KEY_HELP = 0x70,
            KEY_LSK = 0x74,
            KEY_MSK = 0x75,
            KEY_RSK = 0x76,
            KEY_MENU = 0x77,
            KEY_BACKLIGHT = 0x78,
            KEY_PUMP = 0x79;

        #endregion

        /// <summary>
        /// Every operation forwards to this instance, so it must be set through the second
        /// constructor or by a subclass before any method is called.
        /// </summary>
        protected IGA5KService service;

        public GA5KService()
        {

        }

        public GA5KService(IGA5KService service)
        {
            this.service = service;
        }

        /// <summary>
        /// Converted with ToString, so the member name itself (for example "Kill") becomes the
        /// action segment of the URI.
        /// </summary>
        public enum ProcessAction
        {
            Kill,
            Suspend
        }

        /// <summary>
        /// Sent as text by the ServiceControl overload, so ServiceAction.Stop ends up as the
        /// literal segment "Stop".
        /// </summary>
        public enum ServiceAction
        {
            Start,
            Stop,
            Load,
            Unload,
            Register,
            Unregister
        }

        #region methods

        public int CommitSettings(DeviceSettings settings)
        {
            return service.CommitSettings(settings);
        }

        public DeviceSettings ReturnAllSettings(int mode, int detail)
        {
            return service.ReturnAllSettings(mode, detail);
        }

        public DeviceSettings GetSetting(string Category, string Item, int mode, int detail)
        {
            return service.GetSetting(Category, Item, mode, detail);
        }

        public GasChannels ReturnReadings(string channel, string mode, int qty)
        {
            return service.ReturnReadings(channel, mode, qty);
        }

        public GasChannels ReturnAllReadings()
        {
            return service.ReturnAllReadings();
        }

        public LogicalChannels GetLogicalChannels(int updateMode = 0, int adconly = 1)
        {
            return service.GetLogicalChannels(updateMode, adconly);
        }

        public SystemInformation ReturnSystemInformation() { return service.ReturnSystemInformation(); }

        public DiagnosticsChannels ReturnDiagnostics()
        {
            return service.ReturnDiagnostics();
        }

        public Services GetServicesInfo()
        {
            return service.GetServicesInfo();
        }

        public void ServiceControl(string name, string action)
        {
            service.ServiceControl(name, action);
        }

        public void ServiceControl(string name, ServiceAction action)
        {
            service.ServiceControl(name, action.ToString());
        }
        public Processes GetProcessesInfo()
        {
            return service.GetProcessesInfo();
        }

        public void ProcessControl(string name, string action)
        {
            service.ProcessControl(name, action);
        }

        /// <summary>
        /// Goes through the string overload instead of the proxy directly, so both forms share one
        /// path.
        /// </summary>
        public void ProcessControl(string name, ProcessAction action)
        {
            this.ProcessControl(name, action.ToString());
        }

        public Apps GetApps()
        {
            return service.GetApps();
        }

        public void SwitchPumpState(string state)
        {
            service.SwitchPumpState(state);
        }

        public void SwitchSolenoidState(string state)
        {
            service.SwitchSolenoidState(state);
        }

        public void SetBacklight(string mode, int newLevel, bool persist)
        {
            service.SetBacklight(mode, newLevel, persist);
        }

        public void UploadFile(FileTransfer file)
        {
            service.UploadFile(file);
        }

        public Files GetDirectory(string path)
        {
            return service.GetDirectory(path);
        }

        public FileContent GetFile(string path)
        {
            return service.GetFile(path);
        }

        public SQLQuery QueryDB(string query)
        {
            return service.QueryDB(query);
        }

        public Status GetStatus()
        {
            return service.GetStatus();
        }

        public Clock GetClock()
        {
            try
            {
                service.GetClock();

            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return null;
            
        }

        /// <summary>
        /// Reads the clock from the raw reply Message: the "dateTime" attribute of the body element
        /// is parsed with DateTime.Parse under the current culture.
        /// </summary>
        public bool GetClock(out DateTime? time)
        {
            try
            {
                Message response = service.GetClock();
                time = DateTime.Parse(response.GetBodyAttribute("dateTime", null));
                return true;
            }
            catch (Exception ex)
            {
                // Any failure (transport, missing attribute or unparsable text) is written to the
                // console, then time is null and the result false, so callers branch on the return
                // value instead of catching.
                Console.WriteLine(ex.Message);
            }
            time = null;
            return false;

        }

        public void SetClock(DateTime newTime)
        {
            service.SetClock(newTime);
        }

        public void ColdStart()
        {
            service.ColdStart();
        }

        /// <summary>
        /// Maps onto the DELETE registry operation; when the wildcard flag is true, valuename is
        /// passed to the device as a pattern and not matched exactly.
        /// </summary>
        public void ClearSnapUIRegistry(string key, string valuename, bool wildcard)
        {
            service.DeleteRegistryItem(key, valuename, wildcard);
        }

        public bool ClearMemory(string mode)
        {
            return service.ClearMemory(mode);
        }

        public void SwitchOff()
        {
            service.SwitchOff();
        }

        public void Reset()
        {
            service.Reset();
        }

        public void ReloadConfiguration()
        {
            service.ReloadConfiguration();
        }

        public EventLog GetEventLog()
        {
            return service.GetEventLog();
        }

        /// <summary>
        /// Forwards the four values unchanged into the query string; the KEY_ constants above
        /// supply virtualKeyCode.
        /// </summary>
        public void PressKey(byte virtualKeyCode, byte hwScanCode, UInt32 flags, UInt32 extraInfo)
        {
            service.PressKey(virtualKeyCode, hwScanCode, flags, extraInfo);
        }

        /// <summary>
        /// A CommunicationException from this call is swallowed, so callers see no error for
        /// transport failures here; any other exception still propagates.
        /// </summary>
        public void ChangeUSBMode(string mode)
        {
            try
            {
                service.ChangeUSBMode(mode);
            }
            catch (CommunicationException)
            {
            }

        }

        #endregion
    }

    /// <summary>
    /// Appends text lines to one file chosen at construction, reads them back, and logs its own
    /// failures into that same file.
    /// </summary>
    public class IOHelper
    {
        private string fileName;
        private string fileFormat;
        private string qualifiedFile;

        /// <summary>
        /// Allowed extensions, stored in upper case because the constructor compares against
        /// fileformat.ToUpper().
        /// </summary>
        List<string> listFileExtensions = new List<string>() {"TXT","RTF","CSV","CONFIG","DAT","LOG"};

        public IOHelper(string filename, string fileformat)
        { 
            
            // The check is case-insensitive ("txt" and "TXT" both pass), but the extension is
            // stored and used as given.
            if (listFileExtensions.Contains(fileformat.ToUpper()))
            {
                fileName = filename;
                fileFormat = fileformat;
                // For example "logs/run" with "txt" gives "logs/run.txt".
                qualifiedFile = filename + "." + fileformat;
                if (!File.Exists(qualifiedFile))
                {
                    // Resolving to a full path first makes a relative name use the current
                    // directory, so its parent folder can be created before the file.
                    if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(qualifiedFile))))
                        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(qualifiedFile)));

                    // File.Create returns an open stream; closing it at once leaves an empty file
                    // with no handle held, so later writers can open it.
                    FileStream fs = File.Create(qualifiedFile);
                    fs.Close();
                }
            }
        }

        public void WriteToFile(string output)
        {
            try
            {
                // The true flag appends instead of overwriting, and ASCII encoding turns any
                // non-ASCII character into '?'.
                using (StreamWriter sw = new StreamWriter(qualifiedFile, true, System.Text.Encoding.ASCII))
                {
                    sw.WriteLine(output);
                }
            }
            catch (Exception ex)
            {
                // An exception that could not be written is not written again
                if (!output.StartsWith("[ EXCEPTION ]"))
                    WriteException(ex);
            }
        }

        /// <summary>
        /// Reads every line of the file given to the constructor; on an error it logs the exception
        /// and returns the lines collected so far, possibly none.
        /// </summary>
        public List<string> ReadFromFile(string filename)
        {
            List<string> output = new List<string>();
            try
            {
                using (StreamReader sr = new StreamReader(qualifiedFile))
                {
                    string rl;
                    while ((rl = sr.ReadLine()) != null)
                        output.Add(rl);
              
                }
            }
            catch (Exception ex)
            {
                WriteException(ex);
            }

            return output;
        }

        public void SanatiseFileName(String unsanatised)
        {
        }

        public void WriteException(Exception ex)
        {
            // The "[ EXCEPTION ]" prefix must stay identical to the check in WriteToFile, because
            // that match is what stops a failed exception write from logging itself again.
            string err = "[ EXCEPTION ] " + System.DateTime.Now + ": " + ex.Message.ToString();

            StackTrace stackTrace = new StackTrace(ex, true);

            err += Environment.NewLine;
            // The last frame of an exception's stack trace is the outermost recorded method, the
            // one where it was caught; line and column come out as 0 when no debug symbols are
            // available.
            err += "Operation: " + stackTrace.GetFrame(stackTrace.GetFrames().Count() - 1).GetMethod().Name.ToString() + Environment.NewLine;
            err += "Line: " + stackTrace.GetFrame(stackTrace.GetFrames().Count() - 1).GetFileLineNumber() + Environment.NewLine;
            err += "Column: " + stackTrace.GetFrame(stackTrace.GetFrames().Count() - 1).GetFileColumnNumber() + Environment.NewLine;
            // The inner exception, if any, is appended after a comma on the line following the
            // column entry, using its full ToString text.
            err += ex.InnerException != null ? ", " + ex.InnerException : "";
            WriteToFile(err);
        }
    }
}
