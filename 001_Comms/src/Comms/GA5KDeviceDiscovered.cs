using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Peldarix.GA5K.Comms
{
    /// <summary>
    /// Event argument, returned on new GA5K discovery
    /// </summary>
    public class GA5KDeviceDiscovered : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device"></param>
        public GA5KDeviceDiscovered(GA5KDevice device)
        {
            Device = device;
        }

        /// <summary>
        /// The device found
        /// </summary>
        public GA5KDevice Device
        {
            get;
            set;
        }
    }

    public class GA5KDeviceRemoved : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device"></param>
        public GA5KDeviceRemoved(GA5KDevice device)
        {
            Device = device;
        }

        /// <summary>
        /// The device removed
        /// </summary>
        public GA5KDevice Device
        {
            get;
            private set;
        }
    }
}
