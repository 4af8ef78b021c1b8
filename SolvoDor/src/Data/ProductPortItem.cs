/*
 * Holds one product port's state: a seq number, corr and rapos points, a use flag, retry, state
 * and focus as ints, and a raheight double.
 */
using System.Windows;

namespace SolvoDor.Data
{
    public class ProductPortItem
    {
        private int seq_;
        private Point corr_;
        private bool use_yn_;
        private int retry_;
        private int state_;
        private int focus_;
        private Point rapos_;
        private double raheight_;

        public int seq
        {
            get => seq_;
            set
            {
                seq_ = value;
            }
        }

        /// <summary>
        /// corr is a property of the Point struct, so item.corr.X = 1 does not compile; assign a
        /// whole new Point instead, for example item.corr = new Point(1, 2).
        /// </summary>
        public Point corr
        {
            get => corr_;
            set
            {
                corr_ = value;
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

        public int retry
        {
            get => retry_;
            set
            {
                retry_ = value;
            }
        }

        public int state
        {
            get => state_;
            set
            {
                state_ = value;
            }
        }

        public int focus
        {
            get => focus_;
            set
            {
                focus_ = value;
            }
        }

        /// <summary>
        /// rapos follows the same rule as corr: replace the whole Point to change either
        /// coordinate.
        /// </summary>
        public Point rapos
        {
            get => rapos_;
            set
            {
                rapos_ = value;
            }
        }

        public double raheight
        {
            get => raheight_;
            set
            {
                raheight_ = value;
            }
        }
    }
}
