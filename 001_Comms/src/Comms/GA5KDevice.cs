using System;
using UPNPLib;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ServiceModel;
using System.Xml.Serialization;
using System.ServiceModel.Web;

namespace Peldarix.GA5K.Comms
{
    /// <summary>
    /// Communications specific object. Allows direct communications with the GA5K.
    /// </summary>
    public class GA5KDevice : GA5KService
    {
        /// <summary>
        /// The 'WCF' instance having connected
        /// </summary>
        public IGA5KService Service;

        /// <summary>
        /// Device description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Friendly device name
        /// </summary>
        public string FriendlyName { get; set; }

        /// <summary>
        /// Device display name
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// Device model number
        /// </summary>
        public string ModelNumber { get; set; }

        /// <summary>
        /// Device serial number
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// A unique device name
        /// </summary>
        public string UDN { get; private set; }

        /// <summary>
        /// Link to an example model of this instrument
        /// </summary>
        public Uri ModelUrl { get; set; }

        /// <summary>
        /// Link to the manufacturer of this instrument
        /// </summary>
        public Uri ManufacturerUrl { get; set; }

        /// <summary>
        /// The base URI of this instrument
        /// </summary>
        public Uri BaseUrl { get; set; }

        /// <summary>
        /// Latest firmware version on this instrument
        /// </summary>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Number of main gases for this device
        /// </summary>
        public int MainGasCount { get; set; }

        /// <summary>
        /// A list of possibly fitted sensors. Only returned if GA5K application is running on the device.
        /// </summary>
        public List<String> FittedCells { get; set; }

        /// <summary>
        /// If a special 'bottom PCB issue' is on board.
        /// </summary>
        public String BottomPcbIssue { get; set; }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device"></param>
        public GA5KDevice(UPnPDevice device)
        {
            Description = device.Description;
            FriendlyName = device.FriendlyName;
            ModelName = device.ModelName;
            ModelNumber = device.ModelNumber;
            SerialNumber = device.SerialNumber;
            UDN = device.UniqueDeviceName;

            // The Uri constructor throws on null or relative URLs, so the device object is not
            // created.
            ModelUrl = new Uri(device.ModelURL);
            ManufacturerUrl = new Uri(device.ManufacturerURL);
            // BaseUrl keeps only the scheme and host; the port and path of the presentation URL
            // are dropped.
            BaseUrl = new Uri(ReturnURLAddress(device.PresentationURL));

            FittedCells = new List<String>();
        }



        private string ReturnURLAddress(String str)
        {
            String ip = "http://127.0.0.1";
            if (str != null)
            {
                Regex rex = new Regex(@"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b");
                var url = rex.Matches(str);
                ip = url.Count == 0 ? ("http://" + new Uri(str).Host) : ("http://" + url[0].ToString());
            }
            return ip;
        }

        /// <summary>
        /// Connects to this device.
        /// </summary>
        /// <returns>True if connection succesful, false if failure</returns>
        public bool Connect()
        {
            // Limit is 65536 * 100 = 6,553,600 bytes, with a 5 minute send timeout.
            WebHttpBinding b = new WebHttpBinding
            {
                MaxReceivedMessageSize = 65536 * 100,

                SendTimeout = new TimeSpan(0, 5, 0)
            };

            // In buffered transfer mode WCF requires MaxBufferSize to equal
            // MaxReceivedMessageSize.
            b.MaxBufferSize = (int)b.MaxReceivedMessageSize;
            b.ReaderQuotas.MaxArrayLength = 65536 * 100;

            WebChannelFactory<IGA5KService> factory = new WebChannelFactory<IGA5KService>(b,
                new Uri(this.BaseUrl + "ga5k"));

            try
            {
                ((WebHttpBinding)factory.Endpoint.Binding).ReaderQuotas.MaxStringContentLength =
                    256000; //Only accept 'small' datastreams

                // Creating the channel sends nothing to the device, so true means a channel
                // exists, not that the device answered.
                Service = factory.CreateChannel();
                // Also stored in the inherited 'service' field so both refer to the same channel.
                service = Service;
                return true;
            }
            catch (Exception)
            {
                // Abort releases the factory at once instead of closing it gracefully.
                factory.Abort();
            }

            return false;
        }
    }
}
