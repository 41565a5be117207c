/*
 * Turns one raw event record into a readable entry by looking up its descriptor, parsing the
 * space-separated hex payload into typed values and formatting the descriptor's text with them.
 * The constructor looks up srcItem.EventID in the descriptor. When the ID is unknown, it switches
 * to the catch-all entry, whose only data value is the raw ID. Otherwise it walks the descriptor's
 * data type names in order, with a pointer cursor over the parsed byte buffer. Text later feeds
 * Data, in that order, into the description's {n} placeholders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Peldarix.GA5K.Comms
{
    /// <summary>
    /// A local storage for Decoded Event Log items
    /// </summary>
    public class DecodedEventItem
    {
        /// <summary>
        /// Identifier for this event
        /// </summary>
        public uint ID { get; set; }

        /// <summary>
        /// The encoded event type
        /// </summary>
        public Event EventType { get; set; }

        /// <summary>
        /// The 'time' event occurred
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Any data associated with this event
        /// </summary>
        /// <remarks>
        /// Data is stored as a vector, of possible mixed data
        /// types. The order and type of this field should be
        /// determined from the 'event type' passed.
        /// </remarks>
        public List<Object> Data { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DecodedEventItem()
        {

        }

        /// <summary>
        /// Create and populate a new 'DecodedEventItem' from 
        /// a raw 'EventItem' description.
        /// </summary>
        /// <param name="eventLogDescriptorFile">The 'EventLog' descriptor list</param>
        /// <param name="srcItem">The source 'EventItem' from a 'segmented' log response</param>
        public unsafe DecodedEventItem(EventLogDescriptor eventLogDescriptorFile, EventItem srcItem)
        {
            try
            {
                this.ID = srcItem.ID;
                //Find event description
                EventType = eventLogDescriptorFile.FindEvent(srcItem.EventID);

                if (EventType == null)
                {
                    TimeStamp = srcItem.Time;

                    // This finds the catch-all event that the descriptor appends under
                    // uint.MaxValue, with description "Unknown: {0}". The raw EventID stored next
                    // fills that {0}.
                    EventType = eventLogDescriptorFile.FindEvent(uint.MaxValue);

                    Data = new List<object>();
                    Data.Add(srcItem.EventID);
                }
                else
                {
                    TimeStamp = srcItem.Time;

                    // With no payload, Data stays null; Text treats that as zero arguments.
                    if (srcItem.Data != null)
                    {
                        Data = new List<object>();

                        // Each space-separated token becomes one byte. For example, "41 00 42 00"
                        // gives a 4-byte buffer.
                        var byteParts = srcItem.Data.Split(' ');
                        var data = new byte[byteParts.Length];

                        fixed (byte* dataPtr = data)
                        {
                            var dataOffPtr = dataPtr;

                            int idx = 0;
                            foreach (var hex in byteParts)
                            {
                                // When a token fails to parse, TryParse leaves that byte at zero.
                                // The index still advances, so later bytes keep their positions.
                                byte.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out data[idx++]);
                            }

                            idx = 0;
                            //Check if this event item has additional 'data' 
                            if (EventType.DataItemsList != null)
                            {
                                StringBuilder sb = null;

                                idx = 0;

                                for (int dataTypeIdx = 0; dataTypeIdx < EventType.DataItemsList.Length; dataTypeIdx++)
                                {
                                    var dataType = EventType.DataItemsList[dataTypeIdx];

                                    // This is the number of bytes from the cursor to the end of
                                    // the buffer. For example, with 10 bytes and the cursor at 4,
                                    // remaining is 6.
                                    int remaining = data.Length - (int)(dataOffPtr - dataPtr);
                                    // Fixed-size types need their whole width. For example, a
                                    // Double needs 8 bytes, so with 6 remaining the loop stops and
                                    // all later data items are dropped. String types report size
                                    // 0, so they never stop here.
                                    if (remaining < FixedSize(dataType))
                                    {
                                        break;
                                    }

                                    // A type name not listed below adds nothing and does not move
                                    // the cursor.
                                    switch (dataType)
                                    {
                                        case "unicodestring":
                                            {
                                                // The string takes all remaining bytes as 2-byte
                                                // chars in the machine's byte order and skips zero
                                                // chars. On a little-endian machine, 41 00 42 00 00
                                                // 00 yields "AB". An odd trailing byte is not read,
                                                // but the cursor still moves past it.
                                                sb = new StringBuilder(remaining);
                                                for (int i = 0; i + 1 < remaining; i += 2)
                                                {
                                                    char* c = (char*)&dataOffPtr[i];
                                                    if (*c != 0)
                                                    {
                                                        sb.Append(*c);
                                                    }
                                                }
                                                // Advancing by the full remaining count leaves 0
                                                // bytes for later items. Later fixed-size types then
                                                // stop the loop, and later string types add empty
                                                // strings.
                                                dataOffPtr += remaining;
                                                Data.Add(sb.ToString());
                                            }
                                            break;
                                        case "string":
                                            {
                                                // Each remaining byte maps directly to the char with
                                                // the same code, and this also consumes the rest of
                                                // the buffer.
                                                sb = new StringBuilder(remaining);
                                                for (int i = 0; i < remaining; i++)
                                                {
                                                    sb.Append((char)dataOffPtr[i]);
                                                }
                                                dataOffPtr += remaining;
                                                Data.Add(sb.ToString());
                                            }
                                            break;

                                        case "Single":
                                            {
                                                // Fixed-size values are read straight from the
                                                // cursor in machine byte order. The cursor then
                                                // moves by the type's width, here 4 bytes.
                                                var value = *(float*)dataOffPtr;
                                                Data.Add(value);
                                                dataOffPtr += 4;
                                            }
                                            break;
                                        case "Double":
                                            {
                                                var value = *(double*)dataOffPtr;
                                                Data.Add(value);
                                                dataOffPtr += 8;
                                            }
                                            break;
                                        case "UInt8":
                                            {
                                                var value = *dataOffPtr;
                                                Data.Add(value);
                                                dataOffPtr += 1;
                                            }
                                            break;

                                        case "Int16":
                                            {
                                                var value = *(short*)dataOffPtr;
                                                Data.Add(value);
                                                dataOffPtr += 2;

                                            }
                                            break;
                                        case "Int32":
                                            {
                                                var value = *(int*)dataOffPtr;
                                                Data.Add(value);
                                                dataOffPtr += 4;
                                            }
                                            break;

                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                 
            }
        }

        /// <summary>
        /// Returns the byte width that a type needs before it may be read. It gives 0 for the
        /// string types and for unknown names, so the guard above never stops on them.
        /// </summary>
        private static int FixedSize(string dataType)
        {
            switch (dataType)
            {
                case "Single": return 4;
                case "Double": return 8;
                case "UInt8": return 1;
                case "Int16": return 2;
                case "Int32": return 4;
                default: return 0;
            }
        }

        /// <summary>
        /// The expanded and formatted 'description' from the <see cref="EventType"/>
        /// description file.
        /// </summary>
        public String Text
        {
            get
            {
                // An item with no descriptor shows only its ID, for example "(17)".
                if (EventType == null)
                {
                    return "(" + ID.ToString() + ")";
                }

                var data = Data == null ? new object[0] : Data.ToArray();

                try
                {
                    // Data items fill the {0}, {1}, ... placeholders in the order they were
                    // decoded.
                    return string.Format(EventType.Description, data);
                }
                catch (Exception ex)
                {
                    // If formatting fails, for example because a placeholder index exceeds the
                    // number of Data items, the raw description is returned with the exception
                    // message.
                    return string.Format("{0}, ex={1}", EventType.Description, ex.Message);
                }
            }
        }
    }
}
