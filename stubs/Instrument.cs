// Stand-in for the GA5K gas analyser, a device these machines lack: the instrument's REST service
// (IGA5KService) under http://127.0.0.1:<port>/ga5k on WebServiceHost, keeping plain in-memory state.
// It is not the instrument's firmware; run it as "mono Stubs.exe [port]" (port 80 by default).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Peldarix.GA5K.Comms;

namespace Peldarix.GA5K.Stubs
{
    /// <summary>
    /// The instrument's service, with its state in memory
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class Instrument : IGA5KService
    {
        /// <summary>
        /// A file held by the instrument
        /// </summary>
        class StoredFile
        {
            public byte[] Content;
            public DateTime Modified;
            public string Version;
        }

        public readonly Status Status = new Status { SerialNumber = "GA5K-0042", ModelCode = "GA5K", ModelName = "GA5000", Version = "1.2.3.4" };
        public readonly DeviceSettings Settings = new DeviceSettings
        {
            new DeviceSetting { Category = "Site", Name = "Name", DataType = 1, StringValue = "Well 4" },
            new DeviceSetting { Category = "Pump", Name = "Flow", DataType = 2, NumberValue = 250 },
            new DeviceSetting { Category = "Calibration", Name = "Date", DataType = 3, NumberValue = 1700000000 }
        };
        public readonly GasChannels Readings = new GasChannels
        {
            new GasChannel { Id = "CH4", Reading = new GasReading { Raw = 1520, Filtered = 1518, Lin = 62.5, Linz = 62.4 } },
            new GasChannel { Id = "CO2", Reading = new GasReading { Raw = 830, Filtered = 829, Lin = 37.1, Linz = 37.0 } },
            new GasChannel { Id = "O2", Reading = new GasReading { Status = 1, Raw = 12, Filtered = 12, Lin = 0.4, Linz = 0.4 } }
        };
        public readonly Services Services = new Services
        {
            new Service { ID = "HTP0:", DllName = "httpd.dll", Handle = "1", State = "Running" },
            new Service { ID = "UPP0:", DllName = "upnpsvc.dll", Handle = "2", State = "Running" }
        };
        public readonly Processes Processes = new Processes
        {
            new Process { PID = "1", Filename = "nk.exe", ThreadCount = 12 },
            new Process { PID = "2", Filename = "GA5K.exe", ThreadCount = 5 }
        };
        readonly SortedDictionary<string, StoredFile> files = new SortedDictionary<string, StoredFile>(StringComparer.OrdinalIgnoreCase)
        {
            { "\\Windows\\GA5K.exe", new StoredFile { Content = new byte[] { 0x4D, 0x5A, 1 }, Modified = new DateTime(2023, 11, 14, 22, 13, 20), Version = "0001000200030004" } },
            { "\\Windows\\GasLib.dll", new StoredFile { Content = new byte[] { 0x4D, 0x5A, 2 }, Modified = new DateTime(2023, 11, 14, 22, 13, 20), Version = "0001000000000007" } }
        };
        TimeSpan clockOffset;

        public string PumpState, SolenoidState, BacklightMode, USBMode;
        public int BacklightLevel;
        public bool BacklightPersist;
        public readonly List<byte> KeysPressed = new List<byte>();

        /// <summary>
        /// The system commands received, in order
        /// </summary>
        public readonly List<string> Commands = new List<string>();

        /// <summary>
        /// The instrument's clock
        /// </summary>
        public DateTime Now { get { return DateTime.Now + clockOffset; } }

        static T FromXml<T>(string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
            }
        }

        public int CommitSettings(DeviceSettings settings)
        {
            foreach (var setting in settings)
            {
                Settings.RemoveAll(s => s.Category == setting.Category && s.Name == setting.Name);
                Settings.Add(setting);
            }
            return settings.Count;
        }

        public DeviceSettings ReturnAllSettings(int mode, int detail)
        {
            return Settings;
        }

        public DeviceSettings GetSetting(string Category, string Item, int mode, int detail)
        {
            var found = new DeviceSettings();
            found.AddRange(Settings.Where(s => s.Category == Category && s.Name == Item));
            return found;
        }

        public GasChannels ReturnReadings(string channel, string mode, int qty)
        {
            var found = new GasChannels();
            found.AddRange(Readings.Where(c => c.Id == channel));
            return found;
        }

        public GasChannels ReturnAllReadings()
        {
            return Readings;
        }

        public SystemInformation ReturnSystemInformation()
        {
            return new SystemInformation
            {
                SerialNumber = Status.SerialNumber,
                Version = Status.Version,
                Components = new Components { new Component { Name = "GA5K.exe", Version = Status.Version } }
            };
        }

        public DiagnosticsChannels ReturnDiagnostics()
        {
            var channels = new DiagnosticsChannels();
            channels.AddRange(GetLogicalChannels().Select(c => new DiagnosticsChannel { ChannelId = c.LogicalChannelNo.ToString(), ShortName = c.ShortName, UOM = c.Units, ADCChannel = c.AtoDChannelNo }));
            return channels;
        }

        public Services GetServicesInfo()
        {
            return Services;
        }

        public Apps GetApps()
        {
            return FromXml<Apps>("<apps>" + string.Concat(files.Select(f => string.Format(
                "<app><path>{0}</path><fileversion>{1}</fileversion><productversion>{1}</productversion><date>{2:yyyyMMdd\\THHmmss}</date></app>",
                f.Key, f.Value.Version, f.Value.Modified))) + "</apps>");
        }

        public SQLQuery QueryDB(string query)
        {
            Commands.Add("QueryDB " + query);
            return new SQLQuery { row = new List<SQLRow>() };
        }

        public void ServiceControl(string id, string action)
        {
            Services.Single(s => s.ID == id).State = action == "Start" ? "Running" : action == "Stop" ? "Stopped" : action;
        }

        public Processes GetProcessesInfo()
        {
            return Processes;
        }

        public Status GetStatus()
        {
            return Status;
        }

        public void ProcessControl(string name, string action)
        {
            var process = Processes.Single(p => p.Filename == name);
            if (action == "Kill")
            {
                Processes.Remove(process);
            }
            else if (action == "Suspend")
            {
                process.ThreadCount = 0;
            }
        }

        public LogicalChannels GetLogicalChannels(int update = 0, int adconly = 1)
        {
            return FromXml<LogicalChannels>("<logchannels>" +
                "<logchannel><LogChannelNo>1</LogChannelNo><DBChannelNo>11</DBChannelNo><AtoD>3</AtoD><ShortName>CH4</ShortName><Units>%</Units><Lin>62.5</Lin><LinZ>62.4</LinZ></logchannel>" +
                "<logchannel><LogChannelNo>2</LogChannelNo><DBChannelNo>12</DBChannelNo><AtoD>4</AtoD><ShortName>CO2</ShortName><Units>%</Units><Lin>37.1</Lin><LinZ>37.0</LinZ></logchannel>" +
                "<logchannel><LogChannelNo>3</LogChannelNo><DBChannelNo>13</DBChannelNo><AtoD>5</AtoD><ShortName>O2</ShortName><Units>%</Units><Lin>---</Lin><LinZ>---</LinZ></logchannel>" +
                "</logchannels>");
        }

        public void SwitchPumpState(string state)
        {
            PumpState = state;
        }

        public void SwitchSolenoidState(string state)
        {
            SolenoidState = state;
        }

        public void SetBacklight(string mode, int newLevel, bool persist)
        {
            BacklightMode = mode;
            BacklightLevel = newLevel;
            BacklightPersist = persist;
        }

        public void UploadFile(FileTransfer file)
        {
            files[file.FilePath.TrimEnd('\\') + "\\" + file.FileName] = new StoredFile { Content = Convert.FromBase64String(file.FileContent), Modified = Now, Version = "0" };
        }

        public Files GetDirectory(string path)
        {
            var entries = new Files();
            entries.AddRange(files.Where(f => string.Equals(f.Key.Substring(0, f.Key.LastIndexOf('\\')), path.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
                .Select(f => new FileEntry { Name = f.Key.Substring(f.Key.LastIndexOf('\\') + 1), Size = f.Value.Content.Length, Modified = f.Value.Modified.ToString("s") }));
            return entries;
        }

        public FileContent GetFile(string path)
        {
            return new FileContent { Filename = path, Content = files[path].Content };
        }

        public Message GetClock()
        {
            return Message.CreateMessage(MessageVersion.None, "", new XElement("clock", new XAttribute("dateTime", Now.ToString("s"))));
        }

        public void SetClock(DateTime newTimeDate)
        {
            clockOffset = newTimeDate - DateTime.Now;
        }

        public void ColdStart()
        {
            Commands.Add("ColdStart");
        }

        public void DeleteRegistryItem(string key, string valuename, bool wildcard)
        {
            Commands.Add(string.Format("DeleteRegistryItem {0} {1} {2}", key, valuename, wildcard));
        }

        public bool ClearMemory(string mode)
        {
            Commands.Add("ClearMemory " + mode);
            return true;
        }

        public void SwitchOff()
        {
            Commands.Add("SwitchOff");
        }

        public void Reset()
        {
            Commands.Add("Reset");
        }

        public void ReloadConfiguration()
        {
            Commands.Add("ReloadConfiguration");
        }

        public void VerificationReset()
        {
            Commands.Add("VerificationReset");
        }

        public EventLog GetEventLog()
        {
            return FromXml<EventLog>("<events>" +
                "<event><ID>1</ID><TimeStamp>1700000000</TimeStamp><EventID>285212673</EventID><Data>01</Data></event>" +
                "<event><ID>2</ID><TimeStamp>1700000060</TimeStamp><EventID>570425346</EventID><Data>03 00 00 00 80 3F</Data></event>" +
                "</events>");
        }

        public void PressKey(byte virtualKeyCode, byte hwScanCode, uint flags, uint extraInfo)
        {
            KeysPressed.Add(virtualKeyCode);
        }

        public void ChangeUSBMode(string mode)
        {
            USBMode = mode;
        }

        public Storage GetStorage()
        {
            return new Storage
            {
                RAM = new RAMStorage { Load = 40, SizeBytes = 64 << 20, AvailableBytes = 38 << 20 },
                Flash = new FlashStorageList { new FlashStorage { DeviceName = "DSK1:", StoreName = "Flash", BytesPerSector = 512, Sectors = 4096, FreeSectors = 1024, TotalBytes = 2 << 20, TotalFreeBytes = 1 << 19, Partitions = new List<Partition>() } }
            };
        }

        /// <summary>
        /// Serves an instrument on loopback
        /// </summary>
        /// <param name="port">The port of http://127.0.0.1:port/ga5k</param>
        /// <returns>The open host; close it to stop</returns>
        public WebServiceHost Start(int port)
        {
            var host = new WebServiceHost(this, new Uri("http://127.0.0.1:" + port + "/ga5k"));
            var binding = new WebHttpBinding { MaxReceivedMessageSize = 65536 * 100 };
            binding.ReaderQuotas.MaxArrayLength = 65536 * 100;
            binding.ReaderQuotas.MaxStringContentLength = 65536 * 100;
            host.AddServiceEndpoint(typeof(IGA5KService), binding, "").Behaviors.Add(new FileBehavior());
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 80;
            new Instrument().Start(port);
            Console.WriteLine("GA5K instrument stand-in at http://127.0.0.1:{0}/ga5k (Ctrl+C stops it)", port);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// Routes GET /files/{path}?get=1 to GetFile, which Mono's WebServiceHost sends to GetDirectory,
    /// and joins a path or registry key that Mono's client sent with its backslashes as slashes back into
    /// one {path} or {key}
    /// </summary>
    class FileBehavior : WebHttpBehavior
    {
        protected override WebHttpDispatchOperationSelector GetOperationSelector(ServiceEndpoint endpoint)
        {
            return new FileSelector(endpoint);
        }

        class FileSelector : WebHttpDispatchOperationSelector
        {
            public FileSelector(ServiceEndpoint endpoint) : base(endpoint)
            {
            }

            protected override string SelectOperation(ref Message message, out bool uriMatched)
            {
                Uri to = message.Headers.To;
                Match segment = Regex.Match(to.AbsolutePath, "^(.*?/(?:files|reg)/)(.+)$");
                if (segment.Success)
                {
                    string path = Uri.UnescapeDataString(segment.Groups[2].Value).Replace('/', '\\');
                    message.Headers.To = new Uri(to.GetLeftPart(UriPartial.Authority) + segment.Groups[1].Value + Uri.EscapeDataString(path) + to.Query);
                }
                string operation = base.SelectOperation(ref message, out uriMatched);
                return operation == "GetDirectory" && HttpUtility.ParseQueryString(to.Query)["get"] == "1" ? "GetFile" : operation;
            }
        }
    }
}
