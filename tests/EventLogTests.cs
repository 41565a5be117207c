/*
 * Checks EventLogDescriptor and DecodedEventLog against the descriptor file eventlog.xml. Each
 * test builds raw events as XML and reads them with the DataContractSerializer. The tests expect
 * the descriptor's event ids, the decoding of each event's space-separated hex data into typed
 * values, and the text made from the matching description.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Peldarix.GA5K.Comms;
using Xunit;

namespace Peldarix.GA5K.Comms.Tests
{
    public class EventLogTests
    {
        static EventLog ReadLog(string events)
        {
            var serializer = new DataContractSerializer(typeof(EventLog));
            using (var reader = XmlReader.Create(new StringReader("<events>" + events + "</events>")))
            {
                return (EventLog)serializer.ReadObject(reader);
            }
        }

        static string Event(uint id, uint eventId, string data)
        {
            return string.Format("<event><ID>{0}</ID><TimeStamp>1700000000</TimeStamp><EventID>{1}</EventID><Data>{2}</Data></event>", id, eventId, data);
        }

        [Fact]
        public void LoadDescriptorCombinesCategorySeverityAndId()
        {
            var descriptor = EventLogDescriptor.LoadDescriptor("eventlog.xml");

            Assert.Equal(new uint[] { 0x11000001, 0x22000002, 0x21000003, uint.MaxValue },
                descriptor.Events.ConvertAll(e => e.EventID).ToArray());
            // uint.MaxValue is the entry expected to describe unknown ids, as event 999 below
            // shows. An id that matches no entry is expected to give null from FindEvent.
            Assert.Equal("Unknown: {0}", descriptor.FindEvent(uint.MaxValue).Description);
            Assert.Null(descriptor.FindEvent(42));
        }

        [Fact]
        public void ImportDecodesEachDataType()
        {
            var log = new DecodedEventLog(EventLogDescriptor.LoadDescriptor("eventlog.xml"));

            // Import is expected to return true even with event 999, which has no entry of its
            // own. The first event's data is expected to split into a byte, a four-byte float and
            // a four-byte int, giving gas 5, 10.0% and raw 1000.
            Assert.True(log.Import(ReadLog(
                Event(1, 0x11000001, "05 00 00 20 41 E8 03 00 00") +
                Event(2, 0x22000002, "FE FF 00 00 00 00 00 00 E0 3F 6F 6B") +
                Event(3, 0x21000003, "41 00 6C 00") +
                Event(4, 999, ""))));

            // The TimeStamp 1700000000, read as Unix seconds, is 2023-11-14 22:13:20.
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20), log[0].TimeStamp);
            Assert.Equal(1000, log[0].Data[2]);
            Assert.Equal(string.Format("Gas 5: {0:F1}%, raw 1000", 10f), log[0].Text);
            Assert.Equal(string.Format("Sensor -2 out by {0} (ok)", 0.5), log[1].Text);
            Assert.Equal("User Al", log[2].Text);
            Assert.Equal("Unknown: 999", log[3].Text);
            Assert.Equal(4u, log[3].ID);
        }

        [Fact]
        public void DataTooShortForItsTypeStopsDecoding()
        {
            var log = new DecodedEventLog(EventLogDescriptor.LoadDescriptor("eventlog.xml"));
            log.Import(ReadLog(Event(1, 0x11000001, "05 00 00")));

            // After the one byte only two bytes are left, too few for the next value. Data is
            // therefore expected to hold just the byte, and Text is expected to be the unformatted
            // description followed by an "ex=" note.
            Assert.Equal(new object[] { (byte)5 }, log[0].Data.ToArray());
            Assert.StartsWith("Gas {0}: {1:F1}%, raw {2}, ex=", log[0].Text);
        }
    }
}
