using System.Collections.Generic;

namespace HealthCheck
{
    // One channel light of a block
    public class SubBlockData
    {
        // The light's colour of each status class (see the Legend)
        public static readonly Dictionary<string, string> DictLight = new Dictionary<string, string>
        {
            { "statusLightGreen", "#FF5CB85C" },     // Normal
            { "statusLightLightBlue", "#FF87CEFA" }, // Motion
            { "statusLightBlue", "#FF3899F7" },      // PIR
            { "statusLightDarkBlue", "#FF1934BE" },  // Alarm
            { "statusLightOrange", "#FFFFA500" },    // Recovering
            { "statusLightRed", "#FFDD0000" },       // Error
            { "statusLightBlack", "#FF000000" },     // Video loss, offline
            { "statusLightGrey", "#FFB6BCC7" }       // Status check off
        };

        public int Ch { get; set; }
        public int Id { get; set; }
        public string Stat { get; set; }
        public string Light { get; set; } // Brush text of the light's colour
        public string Name { get; set; }

        /// <summary>
        /// Stat is kept as given, while statusClass only picks the colour, so the two are
        /// independent.
        /// </summary>
        public SubBlockData(int ch, int id, string stat, string statusClass, string name)
        {
            Ch = ch;
            Id = id;
            Stat = stat;
            // A statusClass that is not a DictLight key throws KeyNotFoundException, so callers
            // must pass one of the eight keys above.
            Light = DictLight[statusClass];
            Name = name;
        }
    }
}
