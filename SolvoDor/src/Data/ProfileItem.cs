/*
 * Describes one profile with id and name, fibertype as both an id and a string, coreDiameter and
 * claddingDiameter, several int type and region settings, apcAngle, description, change strings,
 * and flags for defects, scratches and multiFiber, plus public lists of ZoneItem and IntfItem. The
 * constructor requires id and name and creates both lists empty; ClearList later empties them in
 * place. Setters store values as given with no range or consistency checks.
 */
using System.Collections.Generic;

namespace SolvoDor.Data
{
    public class ProfileItem
    {
        private int id_;
        private string name_;
        private int fibertype_id_;
        private string fibertype_;
        private double coreDiameter_;
        private double claddingDiameter_;
        /// <summary>
        /// zoneCount is a separate int, not derived from zoneList.Count, so the two can differ, for
        /// example zoneCount 3 with an empty zoneList.
        /// </summary>
        private int zoneCount_;
        private int conectorType_;
        private int apcType_;
        /// <summary>
        /// fitRegion, extRegion and avgRegion are ints whose setters accept any value, negative
        /// included.
        /// </summary>
        private int fitRegion_;
        private int extRegion_;
        private int avgRegion_;
        private double apcAngle_;
        private string description_;
        private bool editable_;
        private string chg_user_;
        private string chg_date_;
        private bool detect_defects_;
        private bool detect_scratches_;
        private int coating_type_;
        private bool multiFiber_;

        /// <summary>
        /// Public fields, not properties: callers can replace them or set them to null directly,
        /// and ClearList would then throw a NullReferenceException on the null list.
        /// </summary>
        public List<ZoneItem> zoneList;
        public List<IntfItem> intfList;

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

        public int fibertype_id {
            get => fibertype_id_;
            set
            {
                fibertype_id_ = value;
            }
        }

        public string fibertype
        {
            get => fibertype_;
            set
            {
                fibertype_ = value;
            }
        }

        public double coreDiameter
        {
            get => coreDiameter_;
            set
            {
                coreDiameter_ = value;
            }
        }

        public double claddingDiameter
        {
            get => claddingDiameter_;
            set
            {
                claddingDiameter_ = value;
            }
        }

        public int zoneCount
        {
            get => zoneCount_;
            set
            {
                zoneCount_ = value;
            }
        }

        public int conectorType
        {
            get => conectorType_;
            set
            {
                conectorType_ = value;
            }
        }

        public int apcType
        {
            get => apcType_;
            set
            {
                apcType_ = value;
            }
        }

        public int fitRegion
        {
            get => fitRegion_;
            set
            {
                fitRegion_ = value;
            }
        }

        public int extRegion
        {
            get => extRegion_;
            set
            {
                extRegion_ = value;
            }
        }

        public int avgRegion
        {
            get => avgRegion_;
            set
            {
                avgRegion_ = value;
            }
        }

        public double apcAngle
        {
            get => apcAngle_;
            set
            {
                apcAngle_ = value;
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

        public bool detect_defects
        {
            get => detect_defects_;
            set
            {
                detect_defects_ = value;
            }
        }

        public bool detect_scratches
        {
            get => detect_scratches_;
            set
            {
                detect_scratches_ = value;
            }
        }

        public int coating_type
        {
            get => coating_type_;
            set
            {
                coating_type_ = value;
            }
        }

        public bool multiFiber
        {
            get => multiFiber_;
            set
            {
                multiFiber_ = value;
            }
        }
        
        /// <summary>
        /// No parameterless constructor exists, so id and name must always be supplied.
        /// </summary>
        public ProfileItem(int id, string name)
        {
            this.id = id;
            this.name = name;

            // Both lists are created here, so Add and ClearList work on a new instance without
            // extra setup.
            this.zoneList = new List<ZoneItem>();
            this.intfList = new List<IntfItem>();
        }

        /// <summary>
        /// Empties the existing lists instead of allocating new ones, so any other reference to
        /// zoneList or intfList sees them empty too; zoneCount is left unchanged.
        /// </summary>
        public void ClearList()
        {
            this.zoneList.Clear();
            // zoneList is cleared first, so if it has been set to null the call throws before
            // intfList is touched.
            this.intfList.Clear();
        }
    }
}
