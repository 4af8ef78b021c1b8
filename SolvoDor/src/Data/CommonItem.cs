/*
 * Plain settable data record: integer id, name, description, an editable flag, and change-user and
 * change-date strings.
 */
using SolvoDor.Collections;
using System;

namespace SolvoDor.Data
{
    public class CommonItem
    {
        public int id { get; set; }

        public string name { get; set; }

        public string description { get; set; }

        public Boolean editable { get; set; }

        public string chg_user { get; set; }

        public string chg_date { get; set; }

        public CommonItem()
        {

        }
    }
}
