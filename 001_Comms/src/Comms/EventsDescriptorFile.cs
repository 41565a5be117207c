using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;

namespace Peldarix.GA5K.Comms
{
    /// <summary>
    /// A 'Category' defined for a series of events.
    /// </summary>
    [XmlRootAttribute(ElementName = "category")]
    public class Category
    {
        /// <summary>
        /// Unique identifier for this category
        /// </summary>
        /// <remarks>
        /// This should NOT be displayed on the GUI
        /// </remarks>
        [XmlAttribute(AttributeName = "id")]
        public UInt32 ID
        {
            get;
            set;
        }

        /// <summary>
        /// Short 'human readable' name.
        /// </summary>
        [XmlAttribute(AttributeName = "tag")]
        public string Tag
        {
            get;
            set;
        }

        /// <summary>
        /// Longer description, designed for 'full' display in the Log
        /// </summary>
        [XmlAttribute(AttributeName = "description")]
        public string Description
        {
            get;
            set;
        }
    }

    /// <summary>
    /// System defined categories of log messages
    /// </summary>
    public class CategoriesList : List<Category>
    {
        /// <summary>
        /// Returns the ID of the 'tag' given, or 0xffffffff (uint.maxvalue)
        /// </summary>
        /// <param name="tag">The human readable 'tag' name of a category to search for</param>
        /// <returns>the ID of the tag, or uint.maxvalue</returns>
        public UInt32 this[string tag]
        {
            get
            {
                foreach (var item in this)
                {
                    if (item.Tag == tag)
                    {
                        return item.ID;
                    }
                }

                return uint.MaxValue; //0xffffffff
            }
            //Do nothing for setter - not permitted, as these must map to GA5K FW!
            set
            {

            }
        }
    }

    /// <summary>
    /// System defined severity levels for an EventItem
    /// </summary>
    [XmlRootAttribute(ElementName = "severity")]
    public class Severity
    {
        /// <summary>
        /// identifier for this severity. This maps back to firmware unique identifiers.
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public UInt32 ID
        {
            get;
            set;
        }

        /// <summary>
        /// Short human readable name for this severity
        /// </summary>
        [XmlAttribute(AttributeName = "tag")]
        public string Tag
        {
            get;
            set;
        }

        /// <summary>
        /// Long description field, suitable for full GUI display
        /// </summary>
        [XmlAttribute(AttributeName = "description")]
        public string Description
        {
            get;
            set;
        }
    }

    /// <summary>
    /// A list of 'severity' records, which map to firmware unique definitions
    /// </summary>
    public class SeveritiesList : List<Severity>
    {
        /// <summary>
        /// Returns the ID of the 'tag' given, or 0xffffffff (uint.maxvalue)
        /// </summary>
        /// <param name="tag">The human readable 'tag' name of a severity to search for</param>
        /// <returns>the ID of the tag, or uint.maxvalue</returns>
        public UInt32 this[string tag]
        {
            get
            {
                foreach (var item in this)
                {
                    if (item.Tag == tag)
                    {
                        return item.ID;
                    }
                }

                return uint.MaxValue; //0xffffffff
            }
            //Do nothing for setter - not permitted, as these must map to GA5K FW!
            set
            {

            }
        }
    }

    /// <summary>
    /// An event occuring within the system.
    /// </summary>
    [XmlRootAttribute(ElementName = "event")]
    public class Event
    {
        /// <summary>
        /// CategoryTag, for mapping back to a valid list of categories ('audit', 'error', etc)
        /// </summary>
        [XmlAttribute(AttributeName = "cat")]
        public string CategoryTag
        {
            get;
            set;
        }

        /// <summary>
        /// SeverityTag, for mapping back to a valid list of severities
        /// </summary>
        [XmlAttribute(AttributeName = "sev")]
        public string SeverityTag
        {
            get;
            set;
        }

        /// <summary>
        /// Unique identifier for this event.
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public UInt32 ID
        {
            get;
            set;
        }

        /// <summary>
        /// Long description field for formatting to GUI on full viewing
        /// </summary>
        [XmlAttribute(AttributeName = "description")]
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// The combined id, category and severity
        /// </summary>
        [XmlIgnore]
        public UInt32 EventID
        {
            get;
            set;
        }

        /// <summary>
        /// Any additional data required for the 'format' of the string, as a list
        /// of data type names ('string', 'unicodestring', 'Single', 'Double', 'UInt8', 'Int16', 'Int32').
        /// </summary>
        [XmlElement(ElementName = "data")]
        public string[] DataItemsList
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a string formatted as 'EventID,'Description''
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0},'{1}'", EventID, Description);
        }
    }

    /// <summary>
    /// A list of known 'events' which can be generated by the system
    /// </summary>
    public class EventsList : List<Event>
    {
    }
}
