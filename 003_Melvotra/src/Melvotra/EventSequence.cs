/*
 * Holds a list of rest and note events, each with a pitch, start time and duration. It offers
 * in-place sorting and filtering by type, copies with scaled or fixed timing, and XML
 * serialization to a string. The copy methods build a new EventSequence and leave the source list
 * unchanged, while Sort and RemoveEventsOfType change the Events list itself.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Melvotra
{
    public class EventSequence
    {
        /********************************************************************/
        // type definitions.

        public enum EventType : short
        {
            /// <summary>
            /// Rest is 0 and Note is 1; CreateFixedDurationsVersion gives every type other than
            /// Rest the note duration.
            /// </summary>
            Rest = 0,
            Note,
        }

        /// <summary>
        /// Pack = 1 lays the fields out with no padding, so the doubles can sit at unaligned
        /// offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Event
        {
            [XmlAttribute]
            public EventType    Type;
            [XmlAttribute]
            public int          Pitch;
            [XmlAttribute]
            public double       StartTime;
            [XmlAttribute]
            public double       Duration;

            /// <summary>
            /// It has no setter, so XmlSerializer leaves it out of the XML, and it is always
            /// recomputed from StartTime and Duration.
            /// </summary>
            public readonly double EndTime => StartTime + Duration;

            // Compares the fields directly: the default Equals, which XmlSerializer calls on the
            // events it writes, reads the packed (unaligned) fields by reflection and faults on Arm.
            public override readonly bool Equals(object obj) => obj is Event e && Type == e.Type && Pitch == e.Pitch && StartTime.Equals(e.StartTime) && Duration.Equals(e.Duration);
            /// <summary>
            /// Combines the same four fields that Equals compares, so equal events hash alike.
            /// </summary>
            public override readonly int GetHashCode() => System.HashCode.Combine(Type, Pitch, StartTime, Duration);
        }

        /********************************************************************/
        // data exchange.

        public readonly List<Event> Events = new List<Event>();

        /********************************************************************/
        // methods.

        public void Sort()
        {
            // OrderBy is a stable sort, so events with equal start times keep their relative
            // order. The list is cleared and refilled because Events is readonly, and any holder
            // of the list then sees the sorted order.
            var sortedEvents = Events.OrderBy(e => e.StartTime).ToList();
            Events.Clear();
            Events.AddRange(sortedEvents);
        }

        public bool HasEventsOfType(EventType eventType)
        {
            return Events.Any(e => e.Type == eventType);
        }

        public void RemoveEventsOfType(EventType eventType)
        {
            Events.RemoveAll(e => e.Type == eventType);
        }

        /// <summary>
        /// Multiplies start and duration by factor. With 0.5, an event at 2 lasting 1 becomes one
        /// at 1 lasting 0.5, and type and pitch are copied unchanged.
        /// </summary>
        public EventSequence CreateTimeScaledVersion(double factor)
        {
            var eventSeq = new EventSequence();

            foreach (var evt in Events)
            {
                var timeScaledEvt = new Event
                {
                    Type = evt.Type,
                    Pitch = evt.Pitch,
                    StartTime = evt.StartTime * factor,
                    Duration = evt.Duration * factor
                };

                eventSeq.Events.Add(timeScaledEvt);
            }

            return eventSeq;
        }

        /// <summary>
        /// Keeps each start time and replaces only the duration by type, so notes overlap when
        /// noteDuration exceeds the gap to the next start.
        /// </summary>
        public EventSequence CreateFixedDurationsVersion(double restDuration, double noteDuration)
        {
            var eventSeq = new EventSequence();

            foreach (var evt in Events)
            {
                var fixedDurationEvt = new Event
                {
                    Type = evt.Type,
                    Pitch = evt.Pitch,
                    StartTime = evt.StartTime,
                    Duration = (evt.Type == EventType.Rest) ? restDuration : noteDuration
                };

                eventSeq.Events.Add(fixedDurationEvt);
            }

            return eventSeq;
        }
        
        public string SerializeToString()
        {
            using (var writer = new Utf8StringWriter())
            {
                // The inner using disposes the XmlTextWriter before ToString runs, which flushes
                // all output into the StringWriter first.
                using (var xmlTextWriter = new XmlTextWriter(writer)
                       {
                           Formatting = Formatting.Indented,
                           Indentation = 1,
                           IndentChar = '\t'
                       })
                {
                    var serializer = new XmlSerializer(GetType());
                    var ns = new XmlSerializerNamespaces();
                    ns.Add("", ""); // set an empty namespace to avoid default namespaces added to the document
                    
                    serializer.Serialize(xmlTextWriter, this, ns);
                }
                return writer.ToString();
            }
        }

        /// <summary>
        /// StringWriter reports UTF-16 by default, which the XML declaration would then name.
        /// Overriding Encoding makes the declaration name utf-8.
        /// </summary>
        class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
