using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using MySqlConnector;
using SolvoDor.Data;
using System.Windows;
using System.Windows.Controls;
using SolvoDor.Insp;
using WelraRex;
using System.Linq;

namespace WelraRex
{
    /// <summary>
    /// Static helper class with no fields, so every method acts on the arguments it is given or on
    /// what it reaches through DataList, DBConnection, Appenv and InspecCommon.
    /// </summary>
    public class DATA
    {
        /// <summary>
        /// Rebuilds one DataList collection chosen by a three-letter mode (USR, VEN, DEV, JTY, CON,
        /// FER, LTY, FTY, PRD, PRC, JIG or PRF); any other mode does nothing. Each case clears its
        /// list before querying, so the list stays partly filled if a row throws. Columns read with
        /// int.Parse or double.Parse throw on a NULL cell, because a DataTable NULL turns into an
        /// empty string, while columns read with TryParse fall back instead. Rows keep the query's
        /// ORDER BY order and, except for PRC, only USE_YN = 'Y' rows are loaded.
        /// </summary>
        public static void refreshData(string _mode)
        {
            // Shared out targets for every TryParse below; a failed TryParse still writes 0 into
            // them, but item fields are only assigned inside the success branch, so they keep
            // their defaults.
            int n;
            double d;
            // sql is reused for the per-row sub-queries of PRD, JIG and PRF, overwritten inside
            // the loops after the main query has already run.
            string sql = string.Empty, uid = string.Empty, pw = string.Empty;
            DataTable dt = null;
            // Holds the child rows of one parent (ports, zones or interferometer limits) and is
            // replaced on every sub-query.
            DataTable dt1 = null;
            switch (_mode)
            {
                case "USR":
                    // Device name and last-changer UID come from correlated sub-selects, so a user
                    // whose DEVICE_ID or CHG_ID matches no row gets an empty string for that field
                    // rather than being dropped.
                    sql = "SELECT ID, UID, NAME, PW, COMPANY, " +
                          " (SELECT NAME FROM TB_DEVICE WHERE ID = A.DEVICE_ID) DEVICE_NAME, DESCRIPTION, " +
                          " (SELECT UID FROM TB_USER WHERE ID = A.CHG_ID) CHG_USER, CHG_DATE " +
                          " FROM TB_USER A WHERE USE_YN = 'Y' ORDER BY UID; ";
                    DataList.userList.Clear();
                    dt = DBConnection.ExecuteQuery(sql);
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            UserItem item = new UserItem();
                            item.id = int.Parse(dr["ID"].ToString());
                            item.uid = dr["UID"].ToString();
                            item.name = dr["NAME"].ToString();
                            item.pw = dr["PW"].ToString();
                            item.company = dr["COMPANY"].ToString();
                            item.device_name = dr["DEVICE_NAME"].ToString();
                            item.description = dr["DESCRIPTION"].ToString();

                            // DESCRIPTION carries the access level as "grade:permission". For "2 :
                            // YYNNNNNN" the split gives two parts, grade 2, grade_name Supervisor
                            // and permission "YYNNNNNN" after trimming. A grade outside 1 to 3
                            // keeps its number but leaves grade_name as the new UserItem had it,
                            // and a non-numeric grade makes int.Parse throw.
                            if (item.description.Length > 0)
                            {
                                string[] _descs = item.description.Split(':');
                                // Text without a colon, or with two or more colons (three or more
                                // parts), falls back to a plain User with an all-N permission
                                // string.
                                if (_descs.Length == 2)
                                {
                                    item.grade = int.Parse(_descs[0].Trim());
                                    switch (item.grade)
                                    {
                                        case 1: item.grade_name = "Administrator"; break;
                                        case 2: item.grade_name = "Supervisor"; break;
                                        case 3: item.grade_name = "User"; break;
                                    }
                                    item.permission = _descs[1].Trim();
                                }
                                else
                                {
                                    item.grade = 3;
                                    item.grade_name = "User";
                                    item.permission = "NNNNNNNN";
                                }
                            }
                            else
                            {
                                // An empty description makes every id below 3, which includes 1
                                // and 2, an Administrator with an all-Y permission string; every
                                // other id becomes a User.
                                if (item.id < 3)
                                {
                                    item.grade = 1;
                                    item.grade_name = "Administrator";
                                    item.permission = "YYYYYYYY";
                                }
                                else
                                {
                                    item.grade = 3;
                                    item.grade_name = "User";
                                    item.permission = "NNNNNNNN";
                                }
                            }
                            item.chg_user = dr["CHG_USER"].ToString();
                            item.chg_date = dr["CHG_DATE"].ToString();
                            DataList.userList.Add(item);
                        }
                    }
                    break;
                // Vendors and devices load as plain CommonItem entries sorted by name; neither
                // query reads EDITABLE, so editable stays as CommonItem sets it.
                case "VEN":
                    sql = "SELECT ID, NAME, DESCRIPTION, " +
                          " (SELECT UID FROM TB_USER WHERE ID = A.CHG_ID) CHG_USER, CHG_DATE " +
                          " FROM TB_VENDOR A WHERE USE_YN = 'Y' ORDER BY NAME; ";
                    DataList.vendorList.Clear();
                    dt = DBConnection.ExecuteQuery(sql);
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            CommonItem item = new CommonItem();
                            item.id = int.Parse(dr["ID"].ToString());
                            item.name = dr["NAME"].ToString();
                            item.description = dr["DESCRIPTION"].ToString();
                            item.chg_user = dr["CHG_USER"].ToString();
                            item.chg_date = dr["CHG_DATE"].ToString();
                            DataList.vendorList.Add(item);
                        }
                    }
                    break;
                // Same shape as the vendor case; deviceList feeds FillComboBox_Device, whose entry
                // values are these ids.
                case "DEV":
                    sql = "SELECT ID, NAME, DESCRIPTION, " +
                          " (SELECT UID FROM TB_USER WHERE ID = A.CHG_ID) CHG_USER, CHG_DATE " +
                          " FROM TB_DEVICE A WHERE USE_YN = 'Y' ORDER BY NAME; ";
                    DataList.deviceList.Clear();
                    dt = DBConnection.ExecuteQuery(sql);
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            CommonItem item = new CommonItem();
                            item.id = int.Parse(dr["ID"].ToString());
                            item.name = dr["NAME"].ToString();
                            item.description = dr["DESCRIPTION"].ToString();
                            item.chg_user = dr["CHG_USER"].ToString();
                            item.chg_date = dr["CHG_DATE"].ToString();
                            DataList.deviceList.Add(item);
                        }
                    }
                    break;
                // Jig types, connectors, ferrules, lens types and fibre types share one pattern:
                // CommonItem plus an EDITABLE flag, ordered by ID rather than by name.
                case "JTY":
                    sql = "SELECT ID, NAME, DESCRIPTION, EDITABLE, " +
                          " (SELECT UID FROM TB_USER WHERE ID = A.CHG_ID) CHG_USER, CHG_DATE " +
                          " FROM TB_JIGTYPE A WHERE USE_YN = 'Y' ORDER BY ID; ";
                    DataList.jigtypeList.Clear();
                    dt = DBConnection.ExecuteQuery(sql);
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            CommonItem item = new CommonItem();
                            item.id = int.Parse(dr["ID"].ToString());
                            item.name = dr["NAME"].ToString();
                            item.description = dr["DESCRIPTION"].ToString();
                            // Only the exact text "Y" counts as editable; "y", "N", NULL and
                            // anything else give false.
                            item.editable = dr["EDITABLE"].ToString().Equals("Y") ? true : false;
                            item.chg_user = dr["CHG_USER"].ToString();
                            item.chg_date = dr["CHG_DATE"].ToString();
                            DataList.jigtypeList.Add(item);
                        }
                    }
                    break;
                case "CON":
                    sql = "SELECT ID, NAME, DESCRIPTION, EDITABLE, " +
                          " (SELECT UID FROM TB_USER WHERE ID = A.CHG_ID) CHG_USER, CHG_DATE " +
                          " FROM TB_CONNECTOR A WHERE USE_YN = 'Y' ORDER BY ID; ";
                    DataList.connectorList.Clear();
                    dt = DBConnection.ExecuteQuery(sql);
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            CommonItem item = new CommonItem();
                            item.id = int.Parse(dr["ID"].ToString());
                            item.name = dr["NAME"].ToString();
                            item.description = dr["DESCRIPTION"].ToString();
                            item.editable = dr["EDITABLE"].ToString().Equals("Y") ? true : false;
                            item.chg_user = dr["CHG_USER"].ToString();
                            item.chg_date = dr["CHG_DATE"].ToString();
                            DataList.connectorList.Add(item);
                        }
                    }
                    break;
                case "FER":
                    sql = "SELECT ID, NAME, DESCRIPTION, EDITABLE, " +
                          " (SELECT UID FROM TB_USER WHERE ID = A.CHG_ID) CHG_USER, CHG_DATE " +
                          " FROM TB_FERRULE A WHERE USE_YN = 'Y' ORDER BY ID; ";
                    DataList.ferruleList.Clear();
                    dt = DBConnection.ExecuteQuery(sql);
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            CommonItem item = new CommonItem();
                            item.id = int.Parse(dr["ID"].ToString());
                            item.name = dr["NAME"].ToString();
                            item.description = dr["DESCRIPTION"].ToString();
                            item.editable = dr["EDITABLE"].ToString().Equals("Y") ? true : false;
                            item.chg_user = dr["CHG_USER"].ToString();
                            item.chg_date = dr["CHG_DATE"].ToString();
                            DataList.ferruleList.Add(item);
                        }
                    }
                    break;
                case "LTY":
                    sql = "SELECT ID, NAME, DESCRIPTION, EDITABLE, " +
                          " (SELECT UID FROM TB_USER WHERE ID = A.CHG_ID) CHG_USER, CHG_DATE " +
                          " FROM TB_LENSTYPE A WHERE USE_YN = 'Y' ORDER BY ID; ";
                    // lenstypeList is what FillComboBox_LensType lists.
                    DataList.lenstypeList.Clear();
                    dt = DBConnection.ExecuteQuery(sql);
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            CommonItem item = new CommonItem();
                            item.id = int.Parse(dr["ID"].ToString());
                            item.name = dr["NAME"].ToString();
                            item.description = dr["DESCRIPTION"].ToString();
                            item.editable = dr["EDITABLE"].ToString().Equals("Y") ? true : false;
                            item.chg_user = dr["CHG_USER"].ToString();
                            item.chg_date = dr["CHG_DATE"].ToString();
                            DataList.lenstypeList.Add(item);
                        }
                    }
                    break;
                case "FTY":
                    sql = "SELECT ID, NAME, DESCRIPTION, EDITABLE, " +
                          " (SELECT UID FROM TB_USER WHERE ID = A.CHG_ID) CHG_USER, CHG_DATE " +
                          " FROM TB_FIBERTYPE A WHERE USE_YN = 'Y' ORDER BY ID; ";
                    // fibertypeList is what FillComboBox_FiberType lists.
                    DataList.fibertypeList.Clear();
                    dt = DBConnection.ExecuteQuery(sql);
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            CommonItem item = new CommonItem();
                            item.id = int.Parse(dr["ID"].ToString());
                            item.name = dr["NAME"].ToString();
                            item.description = dr["DESCRIPTION"].ToString();
                            item.editable = dr["EDITABLE"].ToString().Equals("Y") ? true : false;
                            item.chg_user = dr["CHG_USER"].ToString();
                            item.chg_date = dr["CHG_DATE"].ToString();
                            DataList.fibertypeList.Add(item);
                        }
                    }
                    break;
                // Products carry their jig and vendor names through sub-selects and are ordered by
                // vendor, then jig, then name, so productList is grouped by vendor and jig.
                case "PRD":
                    sql = "SELECT ID, NAME, " +
                          " JIG_ID, (SELECT NAME FROM TB_JIG WHERE ID = A.JIG_ID) JIG_NAME, " +
                          " VENDOR_ID, (SELECT NAME FROM TB_VENDOR WHERE ID = A.VENDOR_ID) VENDOR_NAME, " +
                          " INTERVAL_X, INTERVAL_Y, DESCRIPTION, " +
                          " (SELECT UID FROM TB_USER WHERE ID = A.CHG_ID) CHG_USER, CHG_DATE " +
                          " FROM TB_PRODUCT A WHERE USE_YN = 'Y' " +
                          " ORDER BY VENDOR_ID, JIG_ID, NAME; ";
                    DataList.productList.Clear();
                    dt = DBConnection.ExecuteQuery(sql);
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            ProductItem item = new ProductItem();
                            item.id = int.Parse(dr["ID"].ToString());
                            item.name = dr["NAME"].ToString();
                            item.jig_id = int.Parse(dr["JIG_ID"].ToString());
                            item.jig_name = dr["JIG_NAME"].ToString();
                            item.vendor_id = int.Parse(dr["VENDOR_ID"].ToString());
                            item.vendor_name = dr["VENDOR_NAME"].ToString();
                            item.interval_x = double.Parse(dr["INTERVAL_X"].ToString());
                            item.interval_y = double.Parse(dr["INTERVAL_Y"].ToString());
                            item.description = dr["DESCRIPTION"].ToString();
                            item.chg_user = dr["CHG_USER"].ToString();
                            item.chg_date = dr["CHG_DATE"].ToString();

                            // One extra query per product loads its ports from TB_PRODUCT_SUB by
                            // SEQ; USE_YN is read into use_yn instead of being used as a filter,
                            // so switched-off ports are still listed.
                            sql = string.Format("SELECT SEQ, CORR_X, CORR_Y, USE_YN FROM TB_PRODUCT_SUB WHERE PRODUCT_ID = {0} ORDER BY SEQ; ", item.id);
                            item.portList.Clear();
                            dt1 = DBConnection.ExecuteQuery(sql);
                            if (dt1.Rows.Count > 0)
                            {
                                foreach (DataRow dr1 in dt1.Rows)
                                {
                                    ProductPortItem item1 = new ProductPortItem();
                                    item1.seq = int.Parse(dr1["SEQ"].ToString());
                                    item1.corr = new Point(double.Parse(dr1["CORR_X"].ToString()), double.Parse(dr1["CORR_Y"].ToString()));
                                    item1.use_yn = dr1["USE_YN"].ToString().Equals("Y") ? true : false;
                                    item.portList.Add(item1);
                                }
                            }

                            DataList.productList.Add(item);
                        }
                    }
                    break;
                // Product corrections are keyed by product and device and ordered that way; unlike
                // the other cases every row is loaded, because this query has no USE_YN filter.
                case "PRC":
                    sql = "SELECT PRODUCT_ID, DEVICE_ID, CORR_X, CORR_Y, CORR_Z, LED " +
                          " FROM TB_PRODUCT_COR ORDER BY PRODUCT_ID, DEVICE_ID; ";
                    DataList.procorrList.Clear();
                    dt = DBConnection.ExecuteQuery(sql);
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            ProductCorrItem item = new ProductCorrItem();
                            item.product_id = int.Parse(dr["PRODUCT_ID"].ToString());
                            item.device_id = int.Parse(dr["DEVICE_ID"].ToString());
                            item.correction_x = double.Parse(dr["CORR_X"].ToString());
                            item.correction_y = double.Parse(dr["CORR_Y"].ToString());
                            item.correction_z = double.Parse(dr["CORR_Z"].ToString());
                            item.led = int.Parse(dr["LED"].ToString());
                            DataList.procorrList.Add(item);
                        }
                    }
                    break;
                // Jig rows are ordered by name, then type; POS_X and POS_Y are required numbers,
                // while the remaining geometry columns are optional.
                case "JIG":
                    sql = "SELECT ID, NAME, JIGTYPE_ID, CONNECTOR_ID, FERRULE_ID, PORT_CNT, " +
                          " POS_X, POS_Y, POS_X1F, POS_X2F, POS_Y1F, DBL_SPC, " +
                          " OUT_DIAM, OUT_CNT, OUT_AOFF, OUT_ALIST, " +
                          " IN_DIAM, IN_CNT, IN_AOFF, IN_ALIST, " +
                          " MARGIN, DESCRIPTION, EDITABLE, " +
                          " (SELECT UID FROM TB_USER WHERE ID = A.CHG_ID) CHG_USER, CHG_DATE " +
                          " FROM TB_JIG A WHERE USE_YN = 'Y' " +
                          " ORDER BY NAME, JIGTYPE_ID; ";
                    DataList.jigList.Clear();
                    dt = DBConnection.ExecuteQuery(sql);
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            // The id and name go into the constructor; every other field is set
                            // afterwards.
                            JigItem item = new JigItem(int.Parse(dr["ID"].ToString()), dr["NAME"].ToString());
                            item.jigtype_id = int.Parse(dr["JIGTYPE_ID"].ToString());
                            item.connector_id = int.Parse(dr["CONNECTOR_ID"].ToString());
                            item.ferrule_id = int.Parse(dr["FERRULE_ID"].ToString());
                            item.port_cnt = int.Parse(dr["PORT_CNT"].ToString());
                            item.pos = new Point(double.Parse(dr["POS_X"].ToString()), double.Parse(dr["POS_Y"].ToString()));
                            // Each optional column uses TryParse, so NULL or non-numeric text
                            // leaves the JigItem default instead of throwing.
                            if (double.TryParse(dr["POS_X1F"].ToString(), out d))
                            {
                                item.pos_x1f = d;
                            }
                            if (double.TryParse(dr["POS_X2F"].ToString(), out d))
                            {
                                item.pos_x2f = d;
                            }
                            if (double.TryParse(dr["POS_Y1F"].ToString(), out d))
                            {
                                item.pos_y1f = d;
                            }
                            if (double.TryParse(dr["DBL_SPC"].ToString(), out d))
                            {
                                item.dbl_spc = d;
                            }
                            if (double.TryParse(dr["OUT_DIAM"].ToString(), out d))
                            {
                                item.out_diam = d;
                            }
                            if (int.TryParse(dr["OUT_CNT"].ToString(), out n))
                            {
                                item.out_cnt = n;
                            }
                            if (double.TryParse(dr["OUT_AOFF"].ToString(), out d))
                            {
                                item.out_aoff = d;
                            }
                            // The angle lists are kept as raw strings; nothing here parses them.
                            item.out_alist = dr["OUT_ALIST"].ToString();
                            if (double.TryParse(dr["IN_DIAM"].ToString(), out d))
                            {
                                item.in_diam = d;
                            }
                            if (int.TryParse(dr["IN_CNT"].ToString(), out n))
                            {
                                item.in_cnt = n;
                            }
                            if (double.TryParse(dr["IN_AOFF"].ToString(), out d))
                            {
                                item.in_aoff = d;
                            }
                            item.in_alist = dr["IN_ALIST"].ToString();
                            // A margin above 5.0 is replaced by 1.46 before it is stored: 7.2
                            // becomes 1.46, while 5.0 and 4.9 are kept. An unparsable margin
                            // leaves the default.
                            if (double.TryParse(dr["MARGIN"].ToString(), out d))
                            {
                                if (d > 5.0)
                                {
                                    d = 1.46;
                                }
                                item.margin = d;
                            }
                            item.description = dr["DESCRIPTION"].ToString();
                            item.editable = dr["EDITABLE"].ToString().Equals("Y") ? true : false;
                            item.chg_user = dr["CHG_USER"].ToString();
                            item.chg_date = dr["CHG_DATE"].ToString();

                            // Jig ports come from TB_JIG_SUB ordered by SEQ; POS_X, POS_Y and
                            // REF_VAL are kept as text, so parsing them is left to whoever reads
                            // portList.
                            sql = string.Format("SELECT SEQ, PORT, POS_X, POS_Y, REF_VAL FROM TB_JIG_SUB WHERE JIG_ID = {0} ORDER BY SEQ; ", item.id);
                            item.portList.Clear();
                            dt1 = DBConnection.ExecuteQuery(sql);
                            if (dt1.Rows.Count > 0)
                            {
                                foreach (DataRow dr1 in dt1.Rows)
                                {
                                    JigPortItem item1 = new JigPortItem();
                                    item1.seq = int.Parse(dr1["SEQ"].ToString());
                                    item1.port = int.Parse(dr1["PORT"].ToString());
                                    item1.pos_x = dr1["POS_X"].ToString();
                                    item1.pos_y = dr1["POS_Y"].ToString();
                                    item1.ref_val = dr1["REF_VAL"].ToString();
                                    item.portList.Add(item1);
                                }
                            }

                            DataList.jigList.Add(item);
                        }

                        // Runs only when at least one jig was loaded and only after the loop,
                        // because it looks jigs up by id in the finished jigList to hide those
                        // named in holder.txt.
                        LoadJigArrangement();
                    }
                    break;
                case "PRF":
                    // Profiles bring their fibre-type name through a sub-select; CORE, CLADDING
                    // and ZONE_CNT are required numbers, while connector type, APC type, the three
                    // regions and APC angle are optional.
                    sql = "SELECT ID, NAME, FIBERTYPE_ID, (SELECT NAME FROM TB_FIBERTYPE WHERE ID = A.FIBERTYPE_ID) FIBERTYPE, " +
                          " CORE, CLADDING, ZONE_CNT, CONN_TYPE, APC_TYPE, FIT_REG, EXT_REG, AVG_REG, APC_ANGLE, DESCRIPTION, EDITABLE, " +
                          " (SELECT UID FROM TB_USER WHERE ID = A.CHG_ID) CHG_USER, CHG_DATE " +
                          " FROM TB_PROFILE A WHERE USE_YN = 'Y' " +
                          " ORDER BY ID; ";
                    DataList.profileList.Clear();
                    dt = DBConnection.ExecuteQuery(sql);
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            ProfileItem item = new ProfileItem(int.Parse(dr["ID"].ToString()), dr["NAME"].ToString());
                            item.fibertype_id = int.Parse(dr["FIBERTYPE_ID"].ToString());
                            item.fibertype = dr["FIBERTYPE"].ToString();
                            item.coreDiameter = double.Parse(dr["CORE"].ToString());
                            item.claddingDiameter = double.Parse(dr["CLADDING"].ToString());
                            item.zoneCount = int.Parse(dr["ZONE_CNT"].ToString());
                            // A missing or non-numeric value ends up as 0 in each of these fields,
                            // since TryParse writes 0 on failure.
                            n = 0;
                            int.TryParse(dr["CONN_TYPE"].ToString(), out n);
                            item.conectorType = n;
                            n = 0;
                            int.TryParse(dr["APC_TYPE"].ToString(), out n);
                            item.apcType = n;
                            n = 0;
                            int.TryParse(dr["FIT_REG"].ToString(), out n);
                            item.fitRegion = n;
                            n = 0;
                            int.TryParse(dr["EXT_REG"].ToString(), out n);
                            item.extRegion = n;
                            n = 0;
                            int.TryParse(dr["AVG_REG"].ToString(), out n);
                            item.avgRegion = n;
                            d = 0.0f;
                            double.TryParse(dr["APC_ANGLE"].ToString(), out d);
                            item.apcAngle = d;
                            item.description = dr["DESCRIPTION"].ToString();
                            item.editable = dr["EDITABLE"].ToString().Equals("Y") ? true : false;
                            item.chg_user = dr["CHG_USER"].ToString();
                            item.chg_date = dr["CHG_DATE"].ToString();

                            // Markers inside DESCRIPTION set flags and are removed from the stored
                            // text. "[MF]" marks a multi-fibre profile; then the first of "[DK]",
                            // "[BR]", "[MT]" found sets coating_type 1, 2 or 3 and only that
                            // marker is removed. For "[MF][BR] Polished" the result is multiFiber
                            // true, coating_type 2 and description " Polished"; no coating marker
                            // gives coating_type 0.
                            if (item.description.IndexOf("[MF]") > -1)
                            {
                                item.multiFiber = true;
                                item.description = item.description.Replace("[MF]", string.Empty);
                            }

                            if (item.description.IndexOf("[DK]") > -1)
                            {
                                item.coating_type = 1;
                                item.description = item.description.Replace("[DK]", string.Empty);
                            }
                            else if (item.description.IndexOf("[BR]") > -1)
                            {
                                item.coating_type = 2;
                                item.description = item.description.Replace("[BR]", string.Empty);
                            }
                            else if (item.description.IndexOf("[MT]") > -1)
                            {
                                item.coating_type = 3;
                                item.description = item.description.Replace("[MT]", string.Empty);
                            }
                            else
                            {
                                item.coating_type = 0;
                            }

                            // Zones come from TB_PROFILE_SUB by zone number. Each limit column is
                            // optional: a parsed value stores the limit and turns on its chk flag,
                            // and a zone with any defect or any scratch limit turns on that zone's
                            // group flag and the profile's detect_defects or detect_scratches.
                            // These profile flags are only ever set to true here.
                            sql = string.Format("SELECT ZONE, NAME, COLOR, INNER_DIAM, OUTER_DIAM, " +
                                                "DEF_MAX_DIAM, DEF_MAX_NUM, DEF_MIN_DIAM, " +
                                                "SCR_MAX_NUM, SCR_MAX_WID, SCR_MIN_WID " +
                                                "FROM TB_PROFILE_SUB WHERE PROFILE_ID = {0} ORDER BY ZONE; ", item.id);
                            item.zoneList.Clear();
                            dt1 = DBConnection.ExecuteQuery(sql);
                            if (dt1.Rows.Count > 0)
                            {
                                foreach (DataRow dr1 in dt1.Rows)
                                {
                                    ZoneItem item1 = new ZoneItem();
                                    item1.number = int.Parse(dr1["ZONE"].ToString());
                                    item1.name = dr1["NAME"].ToString();
                                    item1.color = dr1["COLOR"].ToString();
                                    item1.innerDiameter = double.Parse(dr1["INNER_DIAM"].ToString());
                                    item1.outerDiameter = double.Parse(dr1["OUTER_DIAM"].ToString());
                                    if (double.TryParse(dr1["DEF_MAX_DIAM"].ToString(), out d))
                                    {
                                        item1.maxDefectsDiameter = d;
                                        item1.chkMaxDefectDiameter = true;
                                    }
                                    if (int.TryParse(dr1["DEF_MAX_NUM"].ToString(), out n))
                                    {
                                        item1.maxNumberDefect = n;
                                        item1.chkMaxNumberDefect = true;
                                    }
                                    if (double.TryParse(dr1["DEF_MIN_DIAM"].ToString(), out d))
                                    {
                                        item1.minDefectDiameter = d;
                                        item1.chkMinDefectDiameter = true;
                                    }
                                    // Example: a zone with only DEF_MAX_NUM = 3 gets
                                    // maxNumberDefect 3, chkMaxNumberDefect and chkDefects and
                                    // sets the profile's detect_defects, while its scratch flags
                                    // stay off.
                                    if (item1.chkMaxDefectDiameter || item1.chkMaxNumberDefect || item1.chkMinDefectDiameter)
                                    {
                                        item1.chkDefects = true;
                                        item.detect_defects = true;
                                    }
                                    if (int.TryParse(dr1["SCR_MAX_NUM"].ToString(), out n))
                                    {
                                        item1.maxScratches = n;
                                        item1.chkMaxScratches = true;
                                    }
                                    if (double.TryParse(dr1["SCR_MAX_WID"].ToString(), out d))
                                    {
                                        item1.maxScratchWidth = d;
                                        item1.chkMaxScratchWidth = true;
                                    }
                                    if (double.TryParse(dr1["SCR_MIN_WID"].ToString(), out d))
                                    {
                                        item1.minScratchWidth = d;
                                        item1.chkMinScratchWidth = true;
                                    }
                                    if (item1.chkMaxScratches || item1.chkMaxScratchWidth || item1.chkMinScratchWidth)
                                    {
                                        item1.chkScratches = true;
                                        item.detect_scratches = true;
                                    }
                                    item.zoneList.Add(item1);
                                }
                            }

                            // Interferometer limits are read after the [MF] marker was handled,
                            // because the item labels from InterProfile depend on multiFiber.
                            sql = string.Format("SELECT SEQ, VMIN, VMAX, USE_YN FROM TB_PROFILE_INTF WHERE PROFILE_ID = {0} ORDER BY SEQ; ", item.id);
                            item.intfList.Clear();
                            if (dt1 != null)
                            {
                                dt1.Clear();
                            }
                            dt1 = DBConnection.ExecuteQuery(sql);
                            if (dt1.Rows.Count > 0)
                            {
                                foreach (DataRow dr1 in dt1.Rows)
                                {
                                    IntfItem item1 = new IntfItem();
                                    item1.seq = int.Parse(dr1["SEQ"].ToString());
                                    // The label depends on both the sequence number and the
                                    // multi-fibre flag: seq 5 gives "Key Error" for a single-fibre
                                    // profile and "Fiber height [H]" for a multi-fibre one.
                                    item1.item = InterProfile(item1.seq, item.multiFiber);
                                    // A missing VMIN or VMAX becomes 0 because TryParse writes 0
                                    // on failure; res -1 marks the item as not yet judged.
                                    double.TryParse(dr1["VMIN"].ToString(), out d);
                                    item1.min = d;
                                    double.TryParse(dr1["VMAX"].ToString(), out d);
                                    item1.max = d;
                                    item1.use_yn = dr1["USE_YN"].ToString().Equals("Y") ? true : false;
                                    item1.res = -1;
                                    item.intfList.Add(item1);
                                }
                            }

                            DataList.profileList.Add(item);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Lists every lens type in lenstypeList order, pairing each name with its description; it
        /// shows nothing new until refreshData("LTY") has run.
        /// </summary>
        public static void FillComboBox_LensType(ComboBox cbx)
        {
            cbx.Items.Clear();
            for (int i = 0; i < DataList.lenstypeList.Count; i++)
            {
                cbx.Items.Add(new UserComboObject(DataList.lenstypeList[i].name, DataList.lenstypeList[i].description));
            }
        }

        /// <summary>
        /// Sends one port's correction for the current product (InspecCommon._product_id) to the
        /// update_product_sub_corr procedure. X and Y go as text with five decimals in the current
        /// culture's format, so 0.1234567 is sent as "0.12346". productList is not touched, so the
        /// new value shows there only after refreshData("PRD").
        /// </summary>
        public static void UpdateProductPortCorrection(Point pt, int seq)
        {
            MySqlCommand command = new MySqlCommand
            {
                CommandText = "CALL update_product_sub_corr(@PRODUCT_ID, @SEQ, @CORR_X, @CORR_Y); "
            };
            command.Parameters.AddWithValue("PRODUCT_ID", InspecCommon._product_id);
            command.Parameters.AddWithValue("SEQ", seq);
            command.Parameters.AddWithValue("CORR_X", string.Format("{0:F5}", pt.X));
            command.Parameters.AddWithValue("CORR_Y", string.Format("{0:F5}", pt.Y));
            DBConnection.ExecuteNonQuery(command);
        }

        /// <summary>
        /// Passes a code and its value text to the update_position procedure for the device in
        /// Appenv._device_id; nothing in memory is updated.
        /// </summary>
        public static void UpdatePosition(int _code, string _value)
        {
            MySqlCommand command = new MySqlCommand
            {
                CommandText = "CALL update_position(@DEVICE_ID, @CODE, @POS_VAL); "
            };
            command.Parameters.AddWithValue("DEVICE_ID", Appenv._device_id);
            command.Parameters.AddWithValue("CODE", _code);
            command.Parameters.AddWithValue("POS_VAL", _value);
            DBConnection.ExecuteNonQuery(command);
        }

        /// <summary>
        /// Hides jigs listed in config\holder.txt: each non-blank line that parses as an integer is
        /// a jig id, and the matching jigList entry gets visible = false. Non-numeric lines and ids
        /// whose index from findListIndex is below 0 are skipped. A missing or unreadable file is
        /// ignored by the empty catch, leaving every jig as loaded; nothing here sets visible back
        /// to true.
        /// </summary>
        private static void LoadJigArrangement()
        {
            try
            {
                string cfgfile = string.Format("{0}\\config\\holder.txt", Appenv.HomeDir);
                using (StreamReader sr = new StreamReader(cfgfile))
                {
                    int id = 0, idx = 0;
                    string afn;
                    while ((afn = sr.ReadLine()) != null)
                    {
                        if (afn.Length > 0)
                        {
                            if (int.TryParse(afn.Trim(), out id))
                            {
                                idx = DataList.findListIndex("JIG", id);
                                if (idx > -1)
                                {
                                    DataList.jigList[idx].visible = false;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Rebuilds Appenv.main.briList from config\brightness.txt, one "state,pos1,val1,pos2,val2"
        /// line per entry: "3,120,80,110,75" gives state 3, pos1 120, val1 80, pos2 110 and val2
        /// 75. The list is cleared first, so a missing file leaves it empty.
        /// </summary>
        public static void LoadBrightnessList()
        {
            try
            {
                Appenv.main.briList.Clear();
                string cfgfile = string.Format("{0}\\config\\brightness.txt", Appenv.HomeDir);
                using (StreamReader sr = new StreamReader(cfgfile))
                {
                    int nv = 0;
                    string afn;
                    while ((afn = sr.ReadLine()) != null)
                    {
                        if (afn.Length > 0)
                        {
                            string[] vals = afn.Trim().Split(',');
                            // Lines without exactly five fields are skipped, but a five-field line
                            // with a non-integer field stops loading at once, keeping only the
                            // entries read before it.
                            if (vals.Length == 5)
                            {
                                PeakItem item = new PeakItem();
                                if (!int.TryParse(vals[0].Trim(), out nv)) return;
                                item.state = nv;
                                if (!int.TryParse(vals[1].Trim(), out nv)) return;
                                item.pos1 = nv;
                                if (!int.TryParse(vals[2].Trim(), out nv)) return;
                                item.val1 = nv;
                                if (!int.TryParse(vals[3].Trim(), out nv)) return;
                                item.pos2 = nv;
                                if (!int.TryParse(vals[4].Trim(), out nv)) return;
                                item.val2 = nv;
                                Appenv.main.briList.Add(item);
                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Overwrites config\brightness.txt (FileMode.Create truncates it) with the same five-field
        /// lines LoadBrightnessList reads. A missing config folder or a failed write is swallowed
        /// by the empty catch and nothing is reported.
        /// </summary>
        public static void SaveBrightnessList()
        {
            try
            {
                string cfgfile = string.Format("{0}\\config\\brightness.txt", Appenv.HomeDir);
                using (FileStream file = new FileStream(cfgfile, FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter sw = new StreamWriter(file))
                    {
                        for (int i = 0; i < Appenv.main.briList.Count; i++)
                        {
                            sw.WriteLine(string.Format("{0},{1},{2},{3},{4}",
                                Appenv.main.briList[i].state,
                                Appenv.main.briList[i].pos1,
                                Appenv.main.briList[i].val1,
                                Appenv.main.briList[i].pos2,
                                Appenv.main.briList[i].val2));
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Stores the cameras' current targets under key _pid: pos1 and val1 take cam1's 2D and 3D
        /// targets, pos2 and val2 take cam2's. The first entry with that state is overwritten,
        /// otherwise a new entry is added; -1 means no key and does nothing. Only memory changes
        /// until SaveBrightnessList runs.
        /// </summary>
        public static void setBrightnessList(int _pid)
        {
            if (_pid == -1) return;

            bool bchg = false;
            for (int i = 0; i < Appenv.main.briList.Count; i++)
            {
                if (Appenv.main.briList[i].state == _pid)
                {
                    Appenv.main.briList[i].pos1 = InspecCommon.cam1._2d_target;
                    Appenv.main.briList[i].val1 = InspecCommon.cam1._3d_target;
                    Appenv.main.briList[i].pos2 = InspecCommon.cam2._2d_target;
                    Appenv.main.briList[i].val2 = InspecCommon.cam2._3d_target;
                    bchg = true;
                    break;
                }
            }

            if (bchg == false)
            {
                PeakItem item = new PeakItem();
                item.state = _pid;
                item.pos1 = InspecCommon.cam1._2d_target;
                item.val1 = InspecCommon.cam1._3d_target;
                item.pos2 = InspecCommon.cam2._2d_target;
                item.val2 = InspecCommon.cam2._3d_target;
                Appenv.main.briList.Add(item);
            }
        }

        /// <summary>
        /// The reverse of setBrightnessList: copies the first entry whose state equals _pid into
        /// the camera targets. With no match, or with _pid -1, the targets keep their current
        /// values.
        /// </summary>
        public static void getBrightnessList(int _pid)
        {
            if (_pid == -1) return;
            for (int i = 0; i < Appenv.main.briList.Count; i++)
            {
                if (Appenv.main.briList[i].state == _pid)
                {
                    InspecCommon.cam1._2d_target = Appenv.main.briList[i].pos1;
                    InspecCommon.cam1._3d_target = Appenv.main.briList[i].val1;
                    InspecCommon.cam2._2d_target = Appenv.main.briList[i].pos2;
                    InspecCommon.cam2._3d_target = Appenv.main.briList[i].val2;
                    break;
                }
            }
        }

        /// <summary>
        /// Reads config\fringe.txt by position, counting only non-blank lines: the two fringe
        /// delays (200 and 300 when unparsable), then the fringe move (-0.00318), then
        /// "width,height" for the nm size (400,400), then one height each for the mt and mt super
        /// sizes (500,500). Later lines are ignored, and a missing file leaves every value as it
        /// was.
        /// </summary>
        public static void LoadFringeVoltage()
        {
            try
            {
                string cfgfile = string.Format("{0}\\config\\fringe.txt", Appenv.HomeDir);
                using (StreamReader sr = new StreamReader(cfgfile))
                {
                    int iconter = 0; string afn;
                    while ((afn = sr.ReadLine()) != null)
                    {
                        if (afn.Length > 0)
                        {
                            if (iconter == 0)
                            {
                                // TryParse writes into the field directly; on failure it writes 0
                                // first and the default then replaces it.
                                if (!int.TryParse(afn.Trim(), out Appenv.main._fringe_delay[0])) Appenv.main._fringe_delay[0] = 200;
                            }
                            else if (iconter == 1)
                            {
                                if (!int.TryParse(afn.Trim(), out Appenv.main._fringe_delay[1])) Appenv.main._fringe_delay[1] = 300;
                            }
                            else if (iconter == 2)
                            {
                                if (!double.TryParse(afn.Trim(), out InspecCommon._interf_fringe_move)) InspecCommon._interf_fringe_move = -0.00318;
                            }
                            else if (iconter == 3)
                            {
                                string[] vals = afn.Trim().Split(',');
                                if (vals.Length == 2)
                                {
                                    // If either number fails, both values take the default, even
                                    // when the first one parsed; a line without exactly two fields
                                    // leaves the previous values.
                                    if (!int.TryParse(vals[0].Trim(), out InspecCommon._interf_fringe_nm_size.Width) || !int.TryParse(vals[1].Trim(), out InspecCommon._interf_fringe_nm_size.Height))
                                    {
                                        InspecCommon._interf_fringe_nm_size.Width = 400;
                                        InspecCommon._interf_fringe_nm_size.Height = 400;
                                    }
                                }
                            }
                            else if (iconter == 4)
                            {
                                string[] vals = afn.Trim().Split(',');
                                if (vals.Length == 2)
                                {
                                    if (!int.TryParse(vals[0].Trim(), out InspecCommon._interf_fringe_mt_size.Height) || !int.TryParse(vals[1].Trim(), out InspecCommon._interf_fringe_mt_super_size.Height))
                                    {
                                        InspecCommon._interf_fringe_mt_size.Height = 500;
                                        InspecCommon._interf_fringe_mt_super_size.Height = 500;
                                    }
                                }
                            }
                            iconter += 1;
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes the five lines in the order LoadFringeVoltage reads them, truncating the old
        /// file. Numbers use the current culture's format, which the culture-dependent TryParse
        /// calls also use when reading back.
        /// </summary>
        public static void SaveFringeVoltage()
        {
            try
            {
                string cfgfile = string.Format("{0}\\config\\fringe.txt", Appenv.HomeDir);
                using (FileStream file = new FileStream(cfgfile, FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter sw = new StreamWriter(file))
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            sw.WriteLine(string.Format("{0}", Appenv.main._fringe_delay[i]));
                        }
                        sw.WriteLine(string.Format("{0}", InspecCommon._interf_fringe_move));
                        sw.WriteLine(string.Format("{0},{1}", InspecCommon._interf_fringe_nm_size.Width, InspecCommon._interf_fringe_nm_size.Height));
                        sw.WriteLine(string.Format("{0},{1}", InspecCommon._interf_fringe_mt_size.Height, InspecCommon._interf_fringe_mt_super_size.Height));
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Loads interferometer calibration for the current product from config\intfcali{product
        /// id}.txt. The first non-blank line is a count and later lines are data, numbered from 0
        /// by iconter. _jig_mode 0 expects one "x,y" per view, and line i goes to
        /// rviewList[i].intfcali; other modes expect "label,x,y" lines handed to
        /// imgproc.MTIntfCalibration. A malformed data line ends reading, and a missing file is
        /// ignored by the empty catch.
        /// </summary>
        public static void LoadInterCalibration()
        {
            try
            {
                // In mode 1 the MT calibration list and the reference and cosine/sine pairs are
                // reset before reading, so a missing or short file leaves them empty or zero
                // rather than keeping the previous product's values.
                if (InspecCommon._jig_mode == 1)
                {
                    Appenv.main.imgproc.MTCALLIST.Clear();
                    Appenv.main.imgproc.refSxSy = (0.0, 0.0);
                    Appenv.main.imgproc.sxCosSin = (0.0, 0.0);
                    Appenv.main.imgproc.syCosSin = (0.0, 0.0);
                }

                string cfgfile = string.Format("{0}\\config\\intfcali{1}.txt", Appenv.HomeDir, InspecCommon._product_id);
                using (StreamReader sr = new StreamReader(cfgfile))
                {
                    int iconter = -1, rviewsize = 0; double d, d1; string afn;
                    while ((afn = sr.ReadLine()) != null)
                    {
                        if (afn.Length > 0)
                        {
                            if (InspecCommon._jig_mode == 0)
                            {
                                if (iconter == -1)
                                {
                                    // An unparsable count becomes 0, so it only passes when
                                    // rviewList is also empty; a mismatch shows a message and
                                    // stops before any view is changed.
                                    int.TryParse(afn, out rviewsize);
                                    if (Appenv.main.imgproc.rviewList.Count != rviewsize)
                                    {
                                        System.Windows.MessageBox.Show("Incorrect interferometer calibration value.");
                                        return;
                                    }
                                }
                                else
                                {
                                    string[] vals = afn.Split(',');
                                    if (vals.Length != 2 || !double.TryParse(vals[0], out d) || !double.TryParse(vals[1], out d1))
                                    {
                                        break;
                                    }

                                    // Lines beyond the number of views are skipped without
                                    // stopping the read.
                                    if (Appenv.main.imgproc.rviewList.Count > iconter)
                                    {
                                        Appenv.main.imgproc.rviewList[iconter].intfcali.X = d;
                                        Appenv.main.imgproc.rviewList[iconter].intfcali.Y = d1;
                                    }
                                }
                            }
                            else
                            {
                                if (iconter == -1)
                                {
                                    if (!int.TryParse(afn, out rviewsize))
                                    {
                                        System.Windows.MessageBox.Show("Incorrect mt interferometer calibration value.");
                                        return;
                                    }
                                }
                                else
                                {
                                    string[] vals = afn.Split(',');
                                    if (vals.Length != 3 || !double.TryParse(vals[1], out d) || !double.TryParse(vals[2], out d1))
                                    {
                                        break;
                                    }

                                    if (rviewsize >= iconter)
                                    {
                                        Appenv.main.imgproc.MTIntfCalibration(rviewsize, iconter, vals[0].Trim(), d, d1);
                                    }
                                }
                            }
                            iconter += 1;
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes the file LoadInterCalibration reads for the current product, truncating the old
        /// one. Mode 0 writes the view count and one "x,y" per view. Other modes write the
        /// MTCALLIST count, one "angle,xoff,yoff" per entry and then, only when refSxSy is not (0,
        /// 0), one more line with angle 360 and refSxSy that the count does not include.
        /// </summary>
        public static void SaveInterCalibration()
        {
            try
            {
                string cfgfile = string.Format("{0}\\config\\intfcali{1}.txt", Appenv.HomeDir, InspecCommon._product_id);
                using (FileStream file = new FileStream(cfgfile, FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter sw = new StreamWriter(file))
                    {
                        if (InspecCommon._jig_mode == 0)
                        {
                            sw.WriteLine(string.Format("{0}", Appenv.main.imgproc.rviewList.Count));
                            for (int i = 0; i < Appenv.main.imgproc.rviewList.Count; i++)
                            {
                                sw.WriteLine(string.Format("{0},{1}", Appenv.main.imgproc.rviewList[i].intfcali.X, Appenv.main.imgproc.rviewList[i].intfcali.Y));
                            }
                        }
                        else
                        {
                            sw.WriteLine(string.Format("{0}", Appenv.main.imgproc.MTCALLIST.Count));

                            for (int i = 0; i < Appenv.main.imgproc.MTCALLIST.Count; i++)
                            {
                                sw.WriteLine(string.Format("{0},{1},{2}", Appenv.main.imgproc.MTCALLIST[i].angle, Appenv.main.imgproc.MTCALLIST[i].xoff, Appenv.main.imgproc.MTCALLIST[i].yoff));
                            }

                            if (Appenv.main.imgproc.refSxSy.Item1 != 0 || Appenv.main.imgproc.refSxSy.Item2 != 0)
                            {
                                sw.WriteLine(string.Format("{0},{1},{2}", 360, Appenv.main.imgproc.refSxSy.Item1, Appenv.main.imgproc.refSxSy.Item2));
                            }
                        }
                    }
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Same as the lens-type list, but each label gets " MODE" appended, so a fibre type named
        /// X shows as "X MODE".
        /// </summary>
        public static void FillComboBox_FiberType(ComboBox cbx)
        {
            cbx.Items.Clear();
            for (int i = 0; i < DataList.fibertypeList.Count; i++)
            {
                cbx.Items.Add(new UserComboObject(string.Format("{0} MODE", DataList.fibertypeList[i].name), DataList.fibertypeList[i].description));
            }
        }

        /// <summary>
        /// Lists visible jigs after a "SELECT" entry. Each jig entry's value is its index in
        /// jigList, not its id, so hidden jigs make combo positions differ from list indexes;
        /// "SELECT" carries the string "0" while jig entries carry ints.
        /// </summary>
        public static void FillComboBox_Jig(ComboBox cbx, bool _fillOnly)
        {
            cbx.Items.Clear();
            cbx.Items.Add(new UserComboObject("SELECT", "0"));
            for (int i = 0; i < DataList.jigList.Count; i++)
            {
                if (DataList.jigList[i].visible)
                {
                    cbx.Items.Add(new UserComboObject(DataList.jigList[i].name, i));
                }
            }

            // Unless _fillOnly, the current jig (InspecCommon._jig_idx) is picked by setting Text
            // to its name rather than by position, since the SELECT entry and hidden jigs shift
            // positions; an out-of-range index selects "SELECT".
            if (_fillOnly == false)
            {
                if (InspecCommon._jig_idx > -1 && InspecCommon._jig_idx < DataList.jigList.Count)
                {
                    cbx.Text = DataList.jigList[InspecCommon._jig_idx].name;
                }
                else
                {
                    cbx.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Values 1 to 3 match the grade numbers refreshData("USR") reads from DESCRIPTION (1
        /// Administrator, 2 Supervisor, 3 User); 0 is the SELECT placeholder.
        /// </summary>
        public static void FillComboBox_Permission(ComboBox cbx)
        {
            cbx.Items.Clear();
            cbx.Items.Add(new UserComboObject("SELECT", 0));
            cbx.Items.Add(new UserComboObject("ADMINISTRATOR", 1));
            cbx.Items.Add(new UserComboObject("SUPERVISOR", 2));
            cbx.Items.Add(new UserComboObject("USER", 3));
        }

        /// <summary>
        /// Values double along the list, from 1 for FULL to 16 for SIXTEENTH.
        /// </summary>
        public static void FillComboBox_Microstep(ComboBox cbx)
        {
            cbx.Items.Clear();
            cbx.Items.Add(new UserComboObject("FULL", 1));
            cbx.Items.Add(new UserComboObject("HALF", 2));
            cbx.Items.Add(new UserComboObject("QUARTER", 4));
            cbx.Items.Add(new UserComboObject("EIGHTH", 8));
            cbx.Items.Add(new UserComboObject("SIXTEENTH", 16));
        }

        /// <summary>
        /// The first entry is the plain string "SELECT", not a UserComboObject, so code reading the
        /// selected item must expect a string there; the other entries carry device ids.
        /// </summary>
        public static void FillComboBox_Device(ComboBox cbx)
        {
            cbx.Items.Clear();
            cbx.Items.Add("SELECT");
            for (int i = 0; i < DataList.deviceList.Count; i++)
            {
                cbx.Items.Add(new UserComboObject(DataList.deviceList[i].name, DataList.deviceList[i].id));
            }
        }

        /// <summary>
        /// Maps an interferometer item number to its label: 1 to 9 for single-fibre profiles, 1 to
        /// 12 for multi-fibre ones, and an empty string for any other number. refreshData and
        /// JudgeInterProfile take IntfItem.item from here.
        /// </summary>
        public static string InterProfile(int _seq, bool _multiFiber)
        {
            if (!_multiFiber)
            {
                switch (_seq)
                {
                    case 1: return "ROC";
                    case 2: return "Apex Offset";
                    case 3: return "Fiber Height";
                    case 4: return "Angle";
                    case 5: return "Key Error";
                    case 6: return "FiberRoughness Ra";
                    case 7: return "FiberRoughness Rq";
                    case 8: return "FerruleRoughness Ra";
                    case 9: return "FerruleRoughness Rq";
                }
            }
            else
            {
                switch (_seq)
                {
                    case 1: return "Ferrule X angle [Sx]";
                    case 2: return "Ferrule Y angle [Sy]";
                    case 3: return "Ferrule X radius [Rx]";
                    case 4: return "Ferrule Y radius [Ry]";
                    case 5: return "Fiber height [H]";
                    case 6: return "Adjacent heights [HA]";
                    case 7: return "Coplanarity [HB]";
                    case 8: return "Core dip [CD]";
                    case 9: return "Fibers X angle [Gx]";
                    case 10: return "Fibers Y angle [Gy]";
                    case 11: return "Geometry limit [GL]";
                    case 12: return "Valid pixels";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the limits of the first item whose seq matches, or (0, 0) when none does, so a
        /// missing item looks the same as limits of zero.
        /// </summary>
        public static (double, double) getInterProfileMinMax(List<IntfItem> intfList, int _seq)
        {
            for (int i = 0; i < intfList.Count; i++)
            {
                if (intfList[i].seq == _seq)
                {
                    return (intfList[i].min, intfList[i].max);
                }
            }

            return (0, 0);
        }

        /// <summary>
        /// Stores the text on the first matching item only; the return value is always 0.
        /// </summary>
        public static double setInterProfileValue(List<IntfItem> intfList, int _seq, string _val)
        {
            for (int i = 0; i < intfList.Count; i++)
            {
                if (intfList[i].seq == _seq)
                {
                    intfList[i].val = _val;
                    break;
                }
            }

            return 0;
        }

        /// <summary>
        /// Replaces the upper limit of the first matching item; no match does nothing.
        /// </summary>
        public static void setInterProfileMax(List<IntfItem> intfList, int _seq, double _max)
        {
            for (int i = 0; i < intfList.Count; i++)
            {
                if (intfList[i].seq == _seq)
                {
                    intfList[i].max = _max;
                    break;
                }
            }
        }

        /// <summary>
        /// Judges one measured value: res becomes 1 for pass, 0 for fail, or -1 when the item is
        /// switched off (use_yn false). Mode 0, and mode 1 for any item but 3, pass when min &lt;=
        /// value &lt;= max. Item 3 in mode 1, and every item in any other mode, compare a positive
        /// value only with min and a zero or negative one only with max. With min 10 and max 100,
        /// 150 fails the range check but passes the one-sided check.
        /// </summary>
        public static void setInterProfileResult(List<IntfItem> intfList, int _seq, double _cval)
        {
            for (int i = 0; i < intfList.Count; i++)
            {
                if (intfList[i].seq == _seq)
                {
                    // The limits are looked up again by seq, which finds this same item unless the
                    // list holds duplicate numbers.
                    var (min, max) = getInterProfileMinMax(intfList, _seq);
                    double d1 = min;
                    double d2 = max;
                    int res = 0;
                    if (InspecCommon._jig_mode == 0 || (InspecCommon._jig_mode == 1 && _seq != 3))
                    {
                        res = (_cval < d1 || _cval > d2) ? 0 : 1;
                    }
                    else
                    {
                        if (_cval > 0)
                        {
                            res = (_cval < d1) ? 0 : 1;
                        }
                        else
                        {
                            res = (_cval > d2) ? 0 : 1;
                        }
                    }
                    intfList[i].res = intfList[i].use_yn ? res : -1;
                    break;
                }
            }
        }

        /// <summary>
        /// Judges a fibre height given as "lowest~highest": it passes when lowest &gt;= min and
        /// highest &lt;= max, and val is then set to "PASS" or "FAIL". With limits -50 and 50,
        /// "-20~35" passes and "-60~35" fails. A null text, or one without exactly one "~", gives
        /// res -1; non-numeric halves make double.Parse throw.
        /// </summary>
        public static void setInterProfileFiberHeight(List<IntfItem> intfList, int _seq, string _val)
        {
            for (int i = 0; i < intfList.Count; i++)
            {
                if (intfList[i].seq == _seq)
                {
                    var (min, max) = getInterProfileMinMax(intfList, _seq);
                    double d1 = min;
                    double d2 = max;
                    if (_val != null)
                    {
                        string[] _fibs = _val.Split('~');
                        if (_fibs.Length == 2)
                        {
                            double _f1 = double.Parse(_fibs[0]);
                            double _f2 = double.Parse(_fibs[1]);
                            int res = (_f1 < d1 || _f2 > d2) ? 0 : 1;
                            intfList[i].res = intfList[i].use_yn ? res : -1;
                            intfList[i].val = intfList[i].res == 1 ? "PASS" : "FAIL";
                        }
                        else
                        {
                            intfList[i].res = -1;
                        }
                    }
                    else
                    {
                        intfList[i].res = -1;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Formats an item's min (_mnmx 0) or max (any other _mnmx) with the decimals used for its
        /// number: one decimal for every single-fibre item; for multi-fibre, three for 1, 2, 9 and
        /// 10, two for 11 and none for the rest. Multi-fibre item 1 with 2.34567 gives "2.346";
        /// unknown numbers give an empty string.
        /// </summary>
        public static string getInterProfileStr(IntfItem item, int _mnmx, bool _multiFiber)
        {
            if (!_multiFiber)
            {
                switch (item.seq)
                {
                    case 1: return string.Format("{0:F1}", (_mnmx == 0 ? item.min : item.max));
                    case 2: return string.Format("{0:F1}", (_mnmx == 0 ? item.min : item.max)); 
                    case 3: return string.Format("{0:F1}", (_mnmx == 0 ? item.min : item.max)); 
                    case 4: return string.Format("{0:F1}", (_mnmx == 0 ? item.min : item.max)); 
                    case 5: return string.Format("{0:F1}", (_mnmx == 0 ? item.min : item.max)); 
                    case 6: return string.Format("{0:F1}", (_mnmx == 0 ? item.min : item.max)); 
                    case 7: return string.Format("{0:F1}", (_mnmx == 0 ? item.min : item.max)); 
                    case 8: return string.Format("{0:F1}", (_mnmx == 0 ? item.min : item.max)); 
                    case 9: return string.Format("{0:F1}", (_mnmx == 0 ? item.min : item.max));
                    default: return string.Empty;
                }
                
            }
            else
            {
                switch (item.seq)
                {
                    case 1: return string.Format("{0:F3}", (_mnmx == 0 ? item.min : item.max));
                    case 2: return string.Format("{0:F3}", (_mnmx == 0 ? item.min : item.max));
                    case 3: return string.Format("{0:F0}", (_mnmx == 0 ? item.min : item.max));
                    case 4: return string.Format("{0:F0}", (_mnmx == 0 ? item.min : item.max));
                    case 5: return string.Format("{0:F0}", (_mnmx == 0 ? item.min : item.max));
                    case 6: return string.Format("{0:F0}", (_mnmx == 0 ? item.min : item.max));
                    case 7: return string.Format("{0:F0}", (_mnmx == 0 ? item.min : item.max));
                    case 8: return string.Format("{0:F0}", (_mnmx == 0 ? item.min : item.max));
                    case 9: return string.Format("{0:F3}", (_mnmx == 0 ? item.min : item.max));
                    case 10: return string.Format("{0:F3}", (_mnmx == 0 ? item.min : item.max));
                    case 11: return string.Format("{0:F2}", (_mnmx == 0 ? item.min : item.max));
                    case 12: return string.Format("{0:F0}", (_mnmx == 0 ? item.min : item.max));
                    default: return string.Empty;
                }
            }
        }

        /// <summary>
        /// Formats a measured value with the same decimals as getInterProfileStr. _val must be a
        /// boxed double, since a boxed int or float makes the cast throw; the single-fibre branch
        /// casts before checking the number, while multi-fibre item 5 must instead be a string,
        /// printed as is.
        /// </summary>
        public static string getInterProfileVal(int _seq, object _val, bool _multiFiber)
        {
            double _dval = 0.0;
            if (!_multiFiber)
            {
                _dval = (double)_val;
                switch (_seq)
                {
                    case 1: return string.Format("{0:F1}", _dval);
                    case 2: return string.Format("{0:F1}", _dval);
                    case 3: return string.Format("{0:F1}", _dval);
                    case 4: return string.Format("{0:F1}", _dval);
                    case 5: return string.Format("{0:F1}", _dval);
                    case 6: return string.Format("{0:F1}", _dval);
                    case 7: return string.Format("{0:F1}", _dval);
                    case 8: return string.Format("{0:F1}", _dval);
                    case 9: return string.Format("{0:F1}", _dval);
                    default: return string.Empty;
                }
            }
            else
            {
                if (_seq != 5)
                {
                    _dval = (double)_val;
                }
                switch (_seq)
                {
                    case 1: return string.Format("{0:F3}", _dval);
                    case 2: return string.Format("{0:F3}", _dval);
                    case 3: return string.Format("{0:F0}", _dval);
                    case 4: return string.Format("{0:F0}", _dval);
                    case 5: return string.Format("{0}", (string)_val);
                    case 6: return string.Format("{0:F0}", _dval);
                    case 7: return string.Format("{0:F0}", _dval);
                    case 8: return string.Format("{0:F0}", _dval);
                    case 9: return string.Format("{0:F3}", _dval);
                    case 10: return string.Format("{0:F3}", _dval);
                    case 11: return string.Format("{0:F2}", _dval);
                    case 12: return string.Format("{0:F0}", _dval);
                    default: return string.Empty;
                }
            }
        }

        /// <summary>
        /// The selected profile's interferometer items (every item, unlimited, when it has none), judged against
        /// values[seq - 1] where one is given; an MT item 5 takes the fibre heights' form "min~max" instead.
        /// </summary>
        public static List<IntfItem> JudgeInterProfile(bool _multiFiber, double?[] values, string _fiber_height)
        {
            // New IntfItem objects are built, so judging never changes the profile's stored items;
            // labels come from the _multiFiber argument rather than the profile's own flag.
            List<IntfItem> items = new List<IntfItem>();
            // The index is range-checked, so -1 or a stale _profile_idx leaves the list empty and
            // falls through to the blank items below.
            if (InspecCommon._profile_idx > -1 && InspecCommon._profile_idx < DataList.profileList.Count
                && DataList.profileList[InspecCommon._profile_idx].intfList != null)
            {
                foreach (IntfItem pi in DataList.profileList[InspecCommon._profile_idx].intfList)
                {
                    items.Add(new IntfItem { seq = pi.seq, item = InterProfile(pi.seq, _multiFiber), min = pi.min, max = pi.max, use_yn = pi.use_yn, res = -1 });
                }
            }
            // With no usable profile or no stored items, one blank item per label is made (9 or
            // 12), each with res -1 and whatever limits and use_yn IntfItem starts with.
            if (items.Count == 0)
            {
                for (int i = 0; i < (_multiFiber ? 12 : 9); i++)
                {
                    items.Add(new IntfItem { seq = i + 1, item = InterProfile(i + 1, _multiFiber), res = -1 });
                }
            }

            // Without values the items come back unjudged, each with res -1.
            if (values == null)
            {
                return items;
            }
            // values is indexed by seq - 1, so values[0] belongs to item 1. For a single-fibre
            // call with only values[3] = 0.2, item 4 is judged and given the text "0.2"; items
            // whose slot is null or past the end of values keep res -1 and no val.
            foreach (IntfItem item in items)
            {
                if (_multiFiber && item.seq == 5)
                {
                    if (_fiber_height != null)
                    {
                        setInterProfileFiberHeight(items, 5, _fiber_height);
                        // This runs after setInterProfileFiberHeight, so the raw "lowest~highest"
                        // text replaces the "PASS" or "FAIL" it wrote, while res keeps the
                        // verdict.
                        item.val = _fiber_height;
                    }
                }
                else if (item.seq > 0 && item.seq <= values.Length && values[item.seq - 1].HasValue)
                {
                    double v = values[item.seq - 1].Value;
                    setInterProfileResult(items, item.seq, v);
                    item.val = getInterProfileVal(item.seq, v, _multiFiber);
                }
            }
            return items;
        }

        /// <summary>
        /// Picks a share of the numbers 0 to n-1, leaving out those in excludeList (null means
        /// none, and numbers outside the range have no effect). With n 10, exclusions {2, 5} and
        /// 25%, 8 numbers remain and 2 are taken: 0 and 1 in order, or two random ones when
        /// isRandom.
        /// </summary>
        public static List<int> GetSampleWithExclusions(int n, double percentage, List<int> excludeList, bool isRandom = false)
        {
            // Enumerable.Range throws for a negative n; n 0 gives an empty result.
            var sequence = Enumerable.Range(0, n);
            HashSet<int> excludeHash = new HashSet<int>(excludeList ?? new List<int>());
            List<int> available = sequence.Where(x => !excludeHash.Contains(x)).ToList();
            int availableCount = available.Count;
            // Math.Round's default rounds midpoints to the even neighbour: 5 remaining at 50% is
            // 2.5, which becomes 2. The clamp below turns a negative percentage into 0 and
            // anything above 100 into all remaining numbers.
            int targetCount = (int)Math.Round(availableCount * (percentage / 100.0));
            targetCount = Math.Max(0, Math.Min(availableCount, targetCount));
            if (isRandom)
            {
                // A new Random is made on each call and the list is shuffled by random keys, so
                // the result comes back in random order rather than sorted.
                Random rng = new Random();
                return available.OrderBy(x => rng.Next()).Take(targetCount).ToList();
            }
            else
            {
                return available.Take(targetCount).ToList();
            }
        }
    }
}
