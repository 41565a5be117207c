using System.Collections.Generic;

namespace Peldarix.GA5K.Comms
{
    /// <summary>
    /// A storage container for a 'Decoded' Event Log.
    /// </summary>
    public class DecodedEventLog : List<DecodedEventItem>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <remarks>
        /// This class should not be instantiated without a valid <see cref="EventLogDescriptorFile"/>
        /// </remarks>
        public DecodedEventLog()
        {

        }

        private EventLogDescriptor EventLogDescriptorFile { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="eventLogDescriptor">A populated <see cref="EventLogDescriptor"/> object to use to decode this log</param>
        public DecodedEventLog(EventLogDescriptor eventLogDescriptor)
        {
            EventLogDescriptorFile = eventLogDescriptor;
        }

        /// <summary>
        /// Imports a new 'EventLog' that follows the 'segmented' format.
        /// </summary>
        /// <param name="instEvents">A <see cref="EventLog"/> item to import</param>
        /// <returns>Always true</returns>
        public bool Import(EventLog instEvents)
        {
            foreach (var item in instEvents)
            {
                DecodedEventItem decodedItem = new DecodedEventItem(EventLogDescriptorFile, item);
                Add(decodedItem);
            }

            return true;
        }
    }
}
