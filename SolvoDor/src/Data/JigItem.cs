/*
 * Describes one jig as plain get/set properties: identifiers, type and counts, position and
 * spacing doubles, paired out_ and in_ groups of four values each, change details, a visible flag
 * and a list of JigPortItem ports. The nested JigTypeID class names four jigtype_id codes, yet
 * jigtype_id itself is a plain int and accepts any value. Every setter stores what it is given,
 * with no checks or change notification, so keeping fields consistent with each other is up to
 * callers.
 */
using System.Collections.Generic;
using System.Windows;

namespace SolvoDor.Data
{
    public class JigItem
    {
        // jigtype_id: _4 는 product 간격 보정을 하는 linear holder, _8 은 MT(MPO) holder (_jig_mode 1)
        public static class JigTypeID
        {
            public const int FA_4 = 1;      // Linear uniform
            public const int SM_4 = 2;      // Linear non uniform
            public const int FA_8 = 7;      // Circular MT
            public const int SM_8 = 14;     // Circular MT non uniform
        }

        private int id_;
        private string name_;
        private int jigtype_id_;
        private int connector_id_;
        private int ferrule_id_;
        /// <summary>
        /// port_cnt is stored independently of portList, so it and portList.Count can disagree
        /// unless callers keep them in step.
        /// </summary>
        private int port_cnt_;
        private double pos_x1f_;
        private double pos_x2f_;
        private double pos_y1f_;
        private double dbl_spc_;
        private double out_diam_;
        private int out_cnt_;
        private double out_aoff_;
        /// <summary>
        /// out_alist and in_alist are kept as raw strings; this class never parses them.
        /// </summary>
        private string out_alist_;
        private double in_diam_;
        private int in_cnt_;
        private double in_aoff_;
        private string in_alist_;
        private double margin_;
        private string description_;
        private bool editable_;
        private string chg_user_;
        private string chg_date_;
        /// <summary>
        /// The constructor fills portList_, but the public setter replaces it outright and accepts
        /// null.
        /// </summary>
        private List<JigPortItem> portList_;
        private bool visible_;

        /// <summary>
        /// pos is a public field of the Point struct, so jig.pos.X = 3 changes this jig in place,
        /// whereas copying pos to a local and editing the copy leaves the jig unchanged.
        /// </summary>
        public Point pos;

        public int id
        {
            get => id_;
            set
            {
                id_ = value;
            }
        }

        public string name
        {
            get => name_;
            set
            {
                name_ = value;
            }
        }

        public int jigtype_id
        {
            get => jigtype_id_;
            set
            {
                jigtype_id_ = value;
            }
        }

        public int connector_id
        {
            get => connector_id_;
            set
            {
                connector_id_ = value;
            }
        }

        public int ferrule_id
        {
            get => ferrule_id_;
            set
            {
                ferrule_id_ = value;
            }
        }

        public int port_cnt
        {
            get => port_cnt_;
            set
            {
                port_cnt_ = value;
            }
        }

        public double pos_x1f
        {
            get => pos_x1f_;
            set
            {
                pos_x1f_ = value;
            }
        }

        public double pos_x2f
        {
            get => pos_x2f_;
            set
            {
                pos_x2f_ = value;
            }
        }

        public double pos_y1f
        {
            get => pos_y1f_;
            set
            {
                pos_y1f_ = value;
            }
        }

        public double dbl_spc
        {
            get => dbl_spc_;
            set
            {
                dbl_spc_ = value;
            }
        }
        public double out_diam
        {
            get => out_diam_;
            set
            {
                out_diam_ = value;
            }
        }
        public int out_cnt
        {
            get => out_cnt_;
            set
            {
                out_cnt_ = value;
            }
        }
        public double out_aoff
        {
            get => out_aoff_;
            set
            {
                out_aoff_ = value;
            }
        }
        public string out_alist
        {
            get => out_alist_;
            set
            {
                out_alist_ = value;
            }
        }
        public double in_diam
        {
            get => in_diam_;
            set
            {
                in_diam_ = value;
            }
        }
        public int in_cnt
        {
            get => in_cnt_;
            set
            {
                in_cnt_ = value;
            }
        }
        public double in_aoff
        {
            get => in_aoff_;
            set
            {
                in_aoff_ = value;
            }
        }
        public string in_alist
        {
            get => in_alist_;
            set
            {
                in_alist_ = value;
            }
        }

        public double margin
        {
            get => margin_;
            set
            {
                margin_ = value;
            }
        }

        public string description
        {
            get => description_;
            set
            {
                description_ = value;
            }
        }
        public bool editable
        {
            get => editable_;
            set
            {
                editable_ = value;
            }
        }

        public string chg_user
        {
            get => chg_user_;
            set
            {
                chg_user_ = value;
            }
        }

        public string chg_date
        {
            get => chg_date_;
            set
            {
                chg_date_ = value;
            }
        }

        /// <summary>
        /// The getter returns the list itself, not a copy, so Add or Remove through it changes this
        /// jig's ports.
        /// </summary>
        public List<JigPortItem> portList
        {
            get => portList_;
            set
            {
                portList_ = value;
            }
        }

        public bool visible
        {
            get => visible_;
            set
            {
                visible_ = value;
            }
        }

        /// <summary>
        /// Declaring this constructor removes the parameterless one, so every JigItem must be
        /// created with an id and a name.
        /// </summary>
        public JigItem(int id, string name)
        {
            this.id = id;
            this.name = name;
            // visible is forced true here, unlike HolderSmp, whose visible starts at the bool
            // default of false.
            this.visible = true;

            // Each instance gets its own list, so ports added to one jig never appear in another.
            this.portList = new List<JigPortItem>();
            this.portList.Clear();
        }
    }
}
