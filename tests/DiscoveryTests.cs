/*
 * Checks GA5KDiscovery against the stub DeviceFinder. Starting a find reports each of three
 * devices through Discovered. A device taken off while the find runs comes back through Removed.
 * One taken off after Stop does not, because the cancelled find gets none of the stub's
 * DeviceRemoved calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldarix.GA5K.Comms;
using Peldarix.GA5K.Stubs;
using Xunit;

namespace Peldarix.GA5K.Comms.Tests
{
    public class DiscoveryTests
    {
        static Device Device(string serial, string presentationUrl)
        {
            return new Device { SerialNumber = serial, ModelName = "GA5000", UniqueDeviceName = "uuid:" + serial, ModelURL = "http://localhost/ga5000", ManufacturerURL = "http://localhost/", PresentationURL = presentationUrl };
        }

        [Fact]
        public void FindsAndLosesInstruments()
        {
            var first = Device("GA5K-0001", "http://127.0.0.5:8080/index.html");
            var second = Device("GA5K-0002", null);
            var third = Device("GA5K-0003", "http://ga5k-0003:8080/index.html");
            var finder = new DeviceFinder(first, second, third);
            var discovery = new GA5KDiscovery(finder);
            var found = new List<GA5KDevice>();
            var removed = new List<GA5KDevice>();
            discovery.Discovered += (sender, e) => found.Add(e.Device);
            discovery.Removed += (sender, e) => removed.Add(e.Device);

            discovery.Start();
            finder.Remove(first);
            discovery.Stop();
            // Stop cancelled the only find, so the stub reports this removal to no callback and
            // removed keeps its single device.
            finder.Remove(second);

            Assert.Equal(new[] { "GA5K-0001", "GA5K-0002", "GA5K-0003" }, found.Select(d => d.SerialNumber));
            Assert.Equal(new[] { "GA5000", "GA5000", "GA5000" }, found.Select(d => d.ModelName));
            // Each expected base URL keeps only the scheme and host of its presentation URL,
            // dropping the port and page. The device with a null presentation URL is expected at
            // 127.0.0.1.
            Assert.Equal(new[] { new Uri("http://127.0.0.5/"), new Uri("http://127.0.0.1/"), new Uri("http://ga5k-0003/") }, found.Select(d => d.BaseUrl));
            Assert.Same(found[0], removed.Single());
        }
    }
}
