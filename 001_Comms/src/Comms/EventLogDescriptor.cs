using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace Peldarix.GA5K.Comms
{
    /// <summary>
    /// Encapsulates the 'eventlogs' description file
    /// </summary>
    [XmlRoot(ElementName = "eventlog", Namespace = "")]
    public class EventLogDescriptor
    {
        /// <summary>
        /// A list of known categories
        /// </summary>
        [XmlArray("categories"), XmlArrayItem("category")]
        public CategoriesList Categories
        {
            get;
            set;
        }

        /// <summary>
        /// A list of known severities
        /// </summary>
        [XmlArray("severities"), XmlArrayItem("severity")]
        public SeveritiesList Severities
        {
            get;
            set;
        }

        /// <summary>
        /// The list of known events
        /// </summary>
        [XmlArray("events"), XmlArrayItem("event")]
        public EventsList Events
        {
            get;
            set;
        }


        /// <summary>
        /// Generates a 'DecodedEventLog' descriptor file from a known input filename.
        /// </summary>
        /// <param name="filename">Filename to load the XML from</param>
        /// <returns>A populated 'EventLogDescriptor' object</returns>
        public static EventLogDescriptor LoadDescriptor(string filename)
        {
            XmlSerializer xmlDesc = new XmlSerializer(typeof(EventLogDescriptor));

            using (var eventDescriptorFile = new StreamReader(filename))
            using (var xmlReader = XmlReader.Create(eventDescriptorFile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                var val = (EventLogDescriptor)xmlDesc.Deserialize(xmlReader);
                val.GenerateIds();

                return val;
            }
        }

        internal void GenerateIds()
        {
            foreach (var evt in Events)
            {
                evt.EventID = ((Categories[evt.CategoryTag]) << 24) |
                 ((Severities[evt.SeverityTag]) << 28) | evt.ID;
            }

            //Add in a special event for unknown identifiers
            Event unknown = new Event();
            unknown.EventID = uint.MaxValue;
            unknown.Description = "Unknown: {0}";
            unknown.CategoryTag = "misc";
            unknown.SeverityTag = "error";

            Events.Add(unknown);
        }

        /// <summary>
        /// Finds the 'description' of an 'event' from the known list.
        /// </summary>
        /// <param name="eventid">The <see cref="Event.EventID"/></param>
        /// <returns>An <see cref="Event"/>, or null if not found.</returns>
        public Event FindEvent(UInt32 eventid)
        {
            foreach (var item in this.Events)
            {
                if (eventid == item.EventID)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Converts the list of events to a description.
        /// </summary>
        /// <returns>A string, with 'EventID,'Description'' per line</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Event Log ID Data");
            foreach (var item in Events)
            {
                sb.AppendLine(item.ToString());
            }

            return sb.ToString();
        }
    }
}
