/*
 * Holds one jig port entry: int seq and port numbers plus pos_x, pos_y and ref_val, all three
 * stored as strings.
 */
namespace SolvoDor.Data
{
    public class JigPortItem
    {
        private int seq_;
        private int port_;
        /// <summary>
        /// The positions are strings, not numbers, so callers must parse them before doing
        /// arithmetic; nothing here checks that they hold numeric text.
        /// </summary>
        private string pos_x_;
        private string pos_y_;
        private string ref_val_;

        public int seq
        {
            get => seq_;
            set
            {
                seq_ = value;
            }
        }

        public int port
        {
            get => port_;
            set
            {
                port_ = value;
            }
        }

        public string pos_x
        {
            get => pos_x_;
            set
            {
                pos_x_ = value;
            }
        }

        public string pos_y
        {
            get => pos_y_;
            set
            {
                pos_y_ = value;
            }
        }

        public string ref_val
        {
            get => ref_val_;
            set
            {
                ref_val_ = value;
            }
        }
    }
}
