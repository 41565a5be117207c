/*
 * Runs the stub Instrument on a free loopback port and drives it through a connected GA5KDevice.
 * Each call is checked both by what the device returns and by the state the stub records.
 * InstrumentFixture is an xunit class fixture, so one instrument, host and device serve every test
 * in InstrumentTests. Changes one test makes, such as committed settings, removed processes,
 * uploaded files and recorded commands, stay for the tests that follow. Dispose closes the host
 * once they are done.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Web;
using Peldarix.GA5K.Comms;
using Peldarix.GA5K.Stubs;
using Xunit;

namespace Peldarix.GA5K.Comms.Tests
{
    public class InstrumentFixture : IDisposable
    {
        public readonly Instrument Instrument = new Instrument();
        public readonly GA5KDevice Device;
        readonly WebServiceHost host;

        public InstrumentFixture()
        {
            int port = FreePort();
            host = Instrument.Start(port);
            Device = Connect(port);
        }

        /// <summary>
        /// Binding port 0 lets the system pick a free port, which is read back before the listener
        /// is closed so the host can open it.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static GA5KDevice Connect(int port)
        {
            var device = new GA5KDevice(new Device
            {
                SerialNumber = "GA5K-0042", UniqueDeviceName = "uuid:ga5k-0042", ModelURL = "http://localhost/ga5000",
                ManufacturerURL = "http://localhost/", PresentationURL = "http://127.0.0.1:" + port + "/"
            });
            // BaseUrl is expected to drop the port of the presentation URL, so the port is set
            // back before Connect.
            Assert.Equal(new Uri("http://127.0.0.1/"), device.BaseUrl);
            device.BaseUrl = new Uri("http://127.0.0.1:" + port + "/");
            Assert.True(device.Connect());
            return device;
        }

        public void Dispose()
        {
            host.Close();
        }
    }

    public class InstrumentTests : IClassFixture<InstrumentFixture>
    {
        readonly Instrument instrument;
        readonly GA5KDevice device;

        public InstrumentTests(InstrumentFixture fixture)
        {
            instrument = fixture.Instrument;
            device = fixture.Device;
        }

        [Fact]
        public void ConnectedDeviceCallsTheInstrument()
        {
            Assert.Equal("GA5K-0042", device.GetStatus().SerialNumber);
            Assert.Equal("GA5000", device.Service.GetStatus().ModelName);
        }

        [Fact]
        public void SettingsAreCommittedAndReadBackAndRenderedByDataType()
        {
            Assert.Equal(1, device.CommitSettings(new DeviceSettings { new DeviceSetting { Category = "Site", Name = "Name", DataType = 1, StringValue = "Well 9" } }));

            Assert.Equal("Site/Name (1)=Well 9", device.GetSetting("Site", "Name", 0, 0).Single().ToString());
            // The stub's CommitSettings removes the old Site/Name and appends the new one, so it
            // moves to the end. The Calibration date of 1700000000 Unix seconds is expected to
            // render as 20231114 22:13:20.
            Assert.Equal(new[] { "Pump/Flow (2)=250", "Calibration/Date (3)=20231114 22:13:20", "Site/Name (1)=Well 9" },
                device.ReturnAllSettings(0, 0).Select(s => s.ToString()));
        }

        [Fact]
        public void ReadingsAndLogicalChannels()
        {
            Assert.Equal(37.1, device.ReturnReadings("CO2", "lin", 1).Single().Reading.Lin);
            Assert.Equal(new[] { "CH4", "CO2", "O2" }, device.ReturnAllReadings().Select(c => c.Id));

            var channels = device.GetLogicalChannels();
            Assert.Equal("CO2", channels.GetByADC(4).ShortName);
            Assert.Equal(62.5, channels.GetByLogicalChannel(1).Lin);
            Assert.Equal(62.4, channels.GetByLogicalChannel(1).LinZ);
            // The stub gives "---" for the O2 channel's Lin and LinZ, which are expected to read
            // as NaN.
            Assert.True(double.IsNaN(channels.GetByDBChannel(13).Lin) && double.IsNaN(channels.GetByDBChannel(13).LinZ));
            Assert.Null(channels.GetByADC(99));
        }

        [Fact]
        public void SystemIdentity()
        {
            Assert.Equal("1.2.3.4", device.ReturnSystemInformation().Components.Single().Version);
            // The stub builds its diagnostics from the logical channels, so the ADC numbers are
            // their AtoD values 3, 4 and 5.
            Assert.Equal(new[] { 3, 4, 5 }, device.ReturnDiagnostics().Select(c => c.ADCChannel));
            var storage = device.Service.GetStorage();
            Assert.Equal(40, storage.RAM.Load);
            Assert.Equal("DSK1:", storage.Flash.Single().DeviceName);
        }

        [Fact]
        public void ServicesAndProcessesAreControlledByActionName()
        {
            // ServiceControl takes either an action constant or its name as a string. The stub
            // turns Stop into "Stopped" and Start into "Running".
            device.ServiceControl("HTP0:", GA5KService.ServiceAction.Stop);
            Assert.Equal("Stopped", device.GetServicesInfo().Single(s => s.ID == "HTP0:").State);
            device.ServiceControl("HTP0:", "Start");
            Assert.Equal("Running", device.GetServicesInfo().Single(s => s.ID == "HTP0:").State);

            device.ProcessControl("GA5K.exe", GA5KService.ProcessAction.Suspend);
            Assert.Equal(0, device.GetProcessesInfo().Single(p => p.Filename == "GA5K.exe").ThreadCount);
            // The stub's Kill removes the process, leaving only nk.exe of its two.
            device.ProcessControl("GA5K.exe", "Kill");
            Assert.Equal("nk.exe", device.GetProcessesInfo().Single().Filename);
        }

        [Fact]
        public void InstalledSoftwareVersionsAndDates()
        {
            var app = device.GetApps().First(a => a.Path == "\\Windows\\GA5K.exe");
            // The stub stores the version as the sixteen digits 0001000200030004, which the app is
            // expected to show as V1.2.3.4.
            Assert.Equal("V1.2.3.4", app.FileVersion);
            Assert.Equal("V1.2.3.4", app.ProductVersion);
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20), app.DateModified);

            var bad = new App { FileVersionNumber = "zz", ProductVersionNumber = "zz" };
            // Versions that cannot be parsed are expected to show as "V?", and an app with no date
            // is expected to report 2000-01-01.
            Assert.Equal("V?", bad.FileVersion);
            Assert.Equal("V?", bad.ProductVersion);
            Assert.Equal(new DateTime(2000, 1, 1), bad.DateModified);
        }

        [Fact]
        public void HardwareControl()
        {
            device.SwitchPumpState("on");
            device.SwitchSolenoidState("open");
            device.SetBacklight("manual", 80, true);
            device.PressKey(GA5KService.KEY_PUMP, 0, 0, 0);

            Assert.Equal(new object[] { "on", "open", "manual", 80, true }, new object[] { instrument.PumpState, instrument.SolenoidState, instrument.BacklightMode, instrument.BacklightLevel, instrument.BacklightPersist });
            Assert.Equal(new[] { GA5KService.KEY_PUMP }, instrument.KeysPressed);
        }

        [Fact]
        public void FilesAreUploadedListedAndFetched()
        {
            var content = new byte[] { 1, 2, 3, 250 };
            // The stub trims trailing backslashes from FilePath and adds one before the name, so
            // the file is stored as \Temp\note.txt. GetApps lists every stored file, so the upload
            // is listed there too.
            device.UploadFile(new FileTransfer { FileName = "note.txt", FilePath = "\\Temp", FileContent = Convert.ToBase64String(content), FileOp = "put", FileFrom = "client" });

            Assert.Equal("note.txt", device.GetDirectory("\\Temp").Single().Name);
            Assert.Equal(4, device.GetDirectory("\\Temp").Single().Size);
            Assert.Equal(content, device.GetFile("\\Temp\\note.txt").Content);
            Assert.Contains(device.GetApps(), a => a.Path == "\\Temp\\note.txt");
        }

        [Fact]
        public void DatabaseQueryReachesTheInstrument()
        {
            Assert.NotNull(device.QueryDB("select * from readings").row);
            Assert.Contains("QueryDB select * from readings", instrument.Commands);
        }

        [Fact]
        public void SetClockSetsTheInstrumentsClock()
        {
            device.SetClock(new DateTime(2030, 1, 2, 3, 4, 5));
            // The stub keeps the clock as an offset from its local time. The one-minute range
            // allows for time passing between setting and reading.
            Assert.InRange(instrument.Now, new DateTime(2030, 1, 2, 3, 4, 5), new DateTime(2030, 1, 2, 3, 5, 5));
        }

        [Fact]
        public void SystemCommandsReachTheInstrument()
        {
            // Other tests also add to the shared Commands list, so it is cleared first.
            instrument.Commands.Clear();
            device.ColdStart();
            device.ClearSnapUIRegistry("HKLM\\SnapUI", "Lang", true);
            Assert.True(device.ClearMemory("log"));
            device.SwitchOff();
            device.Reset();
            device.ReloadConfiguration();
            device.Service.VerificationReset();
            device.ChangeUSBMode("storage");

            // ChangeUSBMode is expected to set USBMode without adding to Commands, and
            // ClearSnapUIRegistry to reach the instrument as DeleteRegistryItem.
            Assert.Equal(new[] { "ColdStart", "DeleteRegistryItem HKLM\\SnapUI Lang True", "ClearMemory log", "SwitchOff", "Reset", "ReloadConfiguration", "VerificationReset" }, instrument.Commands);
            Assert.Equal("storage", instrument.USBMode);
        }

        [Fact]
        public void ChangeUSBModeSwallowsALostConnection()
        {
            // Nothing listens on this port, yet Connect is expected to succeed. The device's
            // ChangeUSBMode is then expected to swallow the failure that the raw Service call
            // raises.
            var gone = InstrumentFixture.Connect(InstrumentFixture.FreePort());
            gone.ChangeUSBMode("storage");
            Assert.ThrowsAny<CommunicationException>(() => gone.Service.ChangeUSBMode("storage"));
        }
    }
}
