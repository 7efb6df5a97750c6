/*
 * Describes one time span with a flag and begin/end times; the string constructor parses both
 * ends.
 */
using System;

namespace HealthCheck
{
    public class Record
    {
        public bool IsRecord { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }

        public Record(bool isRecord, DateTime begin, DateTime end)
        {   
            IsRecord = isRecord;
            Begin = begin;
            End = end;
        }

        public Record(bool isRecord, string strBegin, string strEnd)
        {
            IsRecord = isRecord;
            // Both strings parse with current culture settings and throw FormatException if
            // invalid.
            Begin = DateTime.Parse(strBegin);
            End = DateTime.Parse(strEnd);
        }
    }
}
