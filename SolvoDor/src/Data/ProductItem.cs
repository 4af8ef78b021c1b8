/*
 * Describes one product: id and name, the jig and vendor it refers to (each as an id plus a name),
 * interval_x and interval_y doubles, a description, chg_user and chg_date strings and a list of
 * ProductPortItem entries. The parameterless constructor only creates the empty port list; every
 * other member keeps its default until set.
 */
using System.Collections.Generic;

namespace SolvoDor.Data
{
    public class ProductItem
    {
        private int id_;
        private string name_;
        private int jig_id_;
        /// <summary>
        /// jig_name is stored separately from jig_id and nothing here keeps them consistent;
        /// changing jig_id leaves jig_name as it was.
        /// </summary>
        private string jig_name_;
        private int vendor_id_;
        /// <summary>
        /// vendor_name is likewise independent of vendor_id.
        /// </summary>
        private string vendor_name_;
        private double interval_x_;
        private double interval_y_;
        private string description_;
        private string chg_user_;
        /// <summary>
        /// chg_date is a plain string, so no date format or parsing is applied here.
        /// </summary>
        private string chg_date_;
        private List<ProductPortItem> portList_;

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

        public int jig_id
        {
            get => jig_id_;
            set
            {
                jig_id_ = value;
            }
        }

        public string jig_name
        {
            get => jig_name_;
            set
            {
                jig_name_ = value;
            }
        }

        public int vendor_id
        {
            get => vendor_id_;
            set
            {
                vendor_id_ = value;
            }
        }

        public string vendor_name
        {
            get => vendor_name_;
            set
            {
                vendor_name_ = value;
            }
        }

        public double interval_x
        {
            get => interval_x_;
            set
            {
                interval_x_ = value;
            }
        }

        public double interval_y
        {
            get => interval_y_;
            set
            {
                interval_y_ = value;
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

        public List<ProductPortItem> portList
        {
            get => portList_;
            set
            {
                portList_ = value;
            }
        }

        public ProductItem()
        {
            // Unlike JigItem, no id or name is required; the list is created so Add works at once,
            // though the portList setter can still replace it with null.
            this.portList = new List<ProductPortItem>();
        }
    }
}
