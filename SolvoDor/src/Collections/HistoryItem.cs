namespace SolvoDor.Collections
{
    // One TB_HISTORY row: a measurement (SDT) of one product on one device.
    public class HistoryItem
    {
        public string sdt { get; set; }

        public int device_id { get; set; }

        public string pn { get; set; }

        public string sn { get; set; }

        public int profile_id { get; set; }

        public int lenstype_id { get; set; }

        public string wn { get; set; }

        public string description { get; set; }

        /// <summary>
        /// chg_user and chg_date hold the last change, with chg_date kept as text rather than a
        /// DateTime.
        /// </summary>
        public string chg_user { get; set; }

        public string chg_date { get; set; }
    }
}
