/*
 * Extends HistoryItem with three extra string properties, slot, ch_m and pf.
 */
using SolvoDor.Collections;

namespace SolvoDor.Data
{
    public class HistoryItemNew : HistoryItem
    {
        public string slot { get; set; }

        public string ch_m { get; set; }

        public string pf { get; set; }
    }
}
