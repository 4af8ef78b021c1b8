/*
 * Carries one row of seven values: a sequence number, an item string, a min and max pair of
 * doubles, a use flag, a string val and an int res, each stored as assigned with no validation.
 */
namespace SolvoDor.Data
{
    public class IntfItem
    {
        private int seq_;
        private string item_;
        private double min_;
        /// <summary>
        /// Nothing keeps max at or above min, so min 5.0 with max 1.0 is accepted as is.
        /// </summary>
        private double max_;
        private bool use_yn_;
        /// <summary>
        /// val is a string while res is an int, and this class converts neither.
        /// </summary>
        private string val_;
        private int res_;

        public int seq
        {
            get => seq_;
            set
            {
                seq_ = value;
            }
        }
        public string item
        {
            get => item_;
            set
            {
                item_ = value;
            }
        }
        public double min
        {
            get => min_;
            set
            {
                min_ = value;
            }
        }
        public double max
        {
            get => max_;
            set
            {
                max_ = value;
            }
        }
        public bool use_yn
        {
            get => use_yn_;
            set
            {
                use_yn_ = value;
            }
        }
        public string val
        {
            get => val_;
            set
            {
                val_ = value;
            }
        }
        public int res
        {
            get => res_;
            set
            {
                res_ = value;
            }
        }
    }
}
