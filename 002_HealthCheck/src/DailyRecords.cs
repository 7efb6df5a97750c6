/*
 * Bundles a day's integer status, its date and its list of Record entries; the second constructor
 * parses the date from text.
 */
using System;
using System.Collections.Generic;

namespace HealthCheck
{
    public class DailyRecords
    {
        public int Status { get; set; }
        public DateTime Date { get; set; }
        public List<Record> ListRecord { get; set; }

        public DailyRecords(int status, DateTime date, List<Record> listRecord) {
            Status = status;
            Date = date;
            ListRecord = listRecord;
        }

        public DailyRecords(int status, string strDate, List<Record> listRecord)
        {
            Status = status;
            // Parsing follows the current culture; invalid text throws FormatException.
            Date = DateTime.Parse(strDate);
            ListRecord = listRecord;
        }
    }
}
