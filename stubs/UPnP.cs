// Stand-in for Windows' UPnP device finder (the UPnP COM component), which these machines lack:
// a finder that reports the devices it is given to the callback of an asynchronous find.
using System.Collections.Generic;
using UPNPLib;

namespace Peldarix.GA5K.Stubs
{
    /// <summary>
    /// A UPnP device as the finder reports it
    /// </summary>
    public class Device : UPnPDevice
    {
        public string Description { get; set; }
        public string FriendlyName { get; set; }
        public string ModelName { get; set; }
        public string ModelNumber { get; set; }
        public string SerialNumber { get; set; }
        public string UniqueDeviceName { get; set; }
        public string ModelURL { get; set; }
        public string ManufacturerURL { get; set; }
        public string PresentationURL { get; set; }
    }

    /// <summary>
    /// Reports its devices on StartAsyncFind, then completes the search
    /// </summary>
    public class DeviceFinder : IUPnPDeviceFinder
    {
        readonly List<UPnPDevice> devices;
        readonly Dictionary<int, IUPnPDeviceFinderCallback> finds = new Dictionary<int, IUPnPDeviceFinderCallback>();
        int lastFind;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="devices">The devices on the network</param>
        public DeviceFinder(params UPnPDevice[] devices)
        {
            this.devices = new List<UPnPDevice>(devices);
        }

        public int CreateAsyncFind(string bstrTypeURI, uint dwFlags, object punkDeviceFinderCallback)
        {
            finds.Add(++lastFind, (IUPnPDeviceFinderCallback)punkDeviceFinderCallback);
            return lastFind;
        }

        public void StartAsyncFind(int lFindData)
        {
            IUPnPDeviceFinderCallback callback;
            foreach (var device in devices.ToArray())
            {
                if (!finds.TryGetValue(lFindData, out callback))
                {
                    return;
                }
                callback.DeviceAdded(lFindData, device);
            }
            if (finds.TryGetValue(lFindData, out callback))
            {
                callback.SearchComplete(lFindData);
            }
        }

        public void CancelAsyncFind(int lFindData)
        {
            finds.Remove(lFindData);
        }

        /// <summary>
        /// Takes a device off the network, and reports it to each find
        /// </summary>
        public void Remove(UPnPDevice device)
        {
            devices.Remove(device);
            foreach (var find in new Dictionary<int, IUPnPDeviceFinderCallback>(finds))
            {
                find.Value.DeviceRemoved(find.Key, device.UniqueDeviceName);
            }
        }
    }
}
