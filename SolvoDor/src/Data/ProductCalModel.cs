/*
 * Holds one row of three doubles (height, mean, sd) and three ints (clad, min, max), each stored
 * as assigned with no validation.
 */
namespace SolvoDor.Data
{
    public class ProductCalModel
    {
        private double height_;
        private double mean_;
        private double sd_;
        private int clad_;
        /// <summary>
        /// min and max are ints while mean and sd are doubles, and nothing enforces min &lt;= max;
        /// for example min 10 with max 2 is accepted.
        /// </summary>
        private int min_;
        private int max_;

        public double height
        {
            get => height_;
            set
            {
                height_ = value;
            }
        }
        public double mean
        {
            get => mean_;
            set
            {
                mean_ = value;
            }
        }
        public double sd
        {
            get => sd_;
            set
            {
                sd_ = value;
            }
        }
        public int clad
        {
            get => clad_;
            set
            {
                clad_ = value;
            }
        }
        public int min
        {
            get => min_;
            set
            {
                min_ = value;
            }
        }
        public int max
        {
            get => max_;
            set
            {
                max_ = value;
            }
        }
    }
}
