/*
 * Holds one event log entry's time, numeric ID, source, type, category and message as plain
 * settable properties.
 */
using System;

namespace SwatLogSweep {
    public class EventLogItem {
        public DateTime DateTime { get; set; }
        public long EventID { get; set; }
        public string Source { get; set; }
        public string Type { get; set; }
        public string Category { get; set; }
        public string Message { get; set; }
    }
}
