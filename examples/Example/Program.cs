using System;
using System.IO;
using GRepositories.Models;
using Peldarix.GA5K.Comms;
using Peldarix.GA5K.Stubs;

namespace Peldarix.GA5K.Example
{
    /// <summary>
    /// Finds the instrument, reads it, decodes its event log and backs up its software.
    /// Usage: Example.exe [instrument address], 127.0.0.1 by default.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "127.0.0.1";

            // The UPnP finder stand-in reports one instrument at that address
            var finder = new DeviceFinder(new Device
            {
                FriendlyName = "GA5K", ModelName = "GA5000", UniqueDeviceName = "uuid:ga5k-example",
                ModelURL = "http://" + address + "/", ManufacturerURL = "http://" + address + "/", PresentationURL = "http://" + address + "/"
            });
            var discovery = new GA5KDiscovery(finder);
            GA5KDevice device = null;
            discovery.Discovered += (sender, e) => device = e.Device;
            discovery.Start();
            // Cancelling removes the find from the finder, so later removals are no longer
            // reported to this discovery.
            discovery.Stop();

            Console.WriteLine("Found {0} at {1}", device.ModelName, device.BaseUrl);
            // On a failed connection the program returns before any read or write.
            if (!device.Connect())
            {
                Console.WriteLine("Could not connect");
                return;
            }

            Status status = device.GetStatus();
            Console.WriteLine("Status: serial {0}, model {1} ({2}), version {3}", status.SerialNumber, status.ModelName, status.ModelCode, status.Version);

            Console.WriteLine("Settings:");
            foreach (DeviceSetting setting in device.ReturnAllSettings(0, 0))
            {
                Console.WriteLine("  " + setting);
            }

            Console.WriteLine("Readings:");
            foreach (GasChannel channel in device.ReturnAllReadings())
            {
                Console.WriteLine("  {0}: raw {1}, lin {2}", channel.Id, channel.Reading.Raw, channel.Reading.Lin);
            }

            Console.WriteLine("Logical channels:");
            foreach (LogicalChannel channel in device.GetLogicalChannels())
            {
                Console.WriteLine("  {0} {1} (ADC {2}): {3} {4}", channel.LogicalChannelNo, channel.ShortName, channel.AtoDChannelNo, channel.Lin, channel.Units);
            }

            device.SwitchPumpState("on");
            device.SetClock(DateTime.Now);
            Console.WriteLine("Pump switched on, clock set");

            Console.WriteLine("Event log:");
            // The descriptor is read from the program's base directory, not the working directory.
            var eventLog = new DecodedEventLog(EventLogDescriptor.LoadDescriptor(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "eventlog.xml")));
            eventLog.Import(device.GetEventLog());
            foreach (DecodedEventItem item in eventLog)
            {
                Console.WriteLine("  {0:yyyy-MM-dd HH:mm:ss} {1}", item.TimeStamp, item.Text);
            }

            var backUp = new BackUpRepository(RepositoryType.BackUp, status.SerialNumber);
            foreach (App app in device.GetApps())
            {
                var item = new ManifestItem
                {
                    Name = app.Path.Substring(app.Path.LastIndexOf('\\') + 1),
                    DevLoc = app.Path,
                    Version = app.FileVersion.TrimStart('V')
                };
                backUp.AddFromDevice(item, device.GetFile(app.Path).Content, "Peldarix", status.ModelName, "1");
            }
            backUp.StoreManifest();
            backUp.CloseRepository();

            Console.WriteLine("Backed up to BackUp_{0}.5kc, manifest:", status.SerialNumber);
            // GetManifestXML serialises the in-memory Manifest property, so it still works after
            // the repository is closed.
            Console.WriteLine(backUp.GetManifestXML());
        }
    }
}
