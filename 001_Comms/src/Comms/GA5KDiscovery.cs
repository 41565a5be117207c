using System;
using System.Collections.Generic;
using UPNPLib;

namespace Peldarix.GA5K.Comms
{
    /// <summary>
    /// Finds GA5K instruments on the network through a UPnP device finder.
    /// </summary>
    public class GA5KDiscovery : IUPnPDeviceFinderCallback
    {
        private readonly IUPnPDeviceFinder finder;
        private readonly Dictionary<string, GA5KDevice> devices = new Dictionary<string, GA5KDevice>();
        private int findData;

        /// <summary>
        /// Raised for each instrument found
        /// </summary>
        public event EventHandler<GA5KDeviceDiscovered> Discovered;

        /// <summary>
        /// Raised for each instrument that leaves the network
        /// </summary>
        public event EventHandler<GA5KDeviceRemoved> Removed;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="finder">The UPnP device finder (on Windows, the UPnP COM finder)</param>
        public GA5KDiscovery(IUPnPDeviceFinder finder)
        {
            this.finder = finder;
        }

        /// <summary>
        /// Starts an asynchronous find for root devices
        /// </summary>
        public void Start()
        {
            findData = finder.CreateAsyncFind("upnp:rootdevice", 0, this);
            finder.StartAsyncFind(findData);
        }

        /// <summary>
        /// Cancels the find
        /// </summary>
        public void Stop()
        {
            finder.CancelAsyncFind(findData);
        }

        public void DeviceAdded(int lFindData, UPnPDevice pDevice)
        {
            GA5KDevice device = new GA5KDevice(pDevice);
            devices[device.UDN] = device;

            if (Discovered != null)
            {
                Discovered(this, new GA5KDeviceDiscovered(device));
            }
        }

        public void DeviceRemoved(int lFindData, string bstrUDN)
        {
            GA5KDevice device;
            if (devices.TryGetValue(bstrUDN, out device))
            {
                devices.Remove(bstrUDN);

                if (Removed != null)
                {
                    Removed(this, new GA5KDeviceRemoved(device));
                }
            }
        }

        public void SearchComplete(int lFindData)
        {
        }
    }
}
