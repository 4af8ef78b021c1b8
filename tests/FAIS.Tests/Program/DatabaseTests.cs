/*
 * xUnit tests that run the program's own SQL and stored-procedure calls through DBConnection
 * against a test database. The constructor calls TestDb.Use before each test, and the "Appenv"
 * collection keeps these tests from running alongside others in that collection. Cmd builds
 * parameterized commands the same way the windows do. Login repeats TryChangeUser's lookup.
 * SaveJig, ProfileSub and TestDb.Unique names let each test create its own rows, so repeated runs
 * do not collide.
 */
using MySqlConnector;
using WelraRex;
using Xunit;

namespace FAIS.Tests.Program
{
    // The program's statements, as its windows send them, through DBConnection against the shipped schema.
    [Collection("Appenv")]
    public class DatabaseTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this runs before each one.
        /// </summary>
        public DatabaseTests() => TestDb.Use();

        static MySqlCommand Cmd(string sql, params (string, object)[] ps)
        {
            MySqlCommand cmd = new MySqlCommand { CommandText = sql };
            // Parameter names are given without '@', as TryChangeUser does.
            foreach (var (n, v) in ps) cmd.Parameters.AddWithValue(n, v);
            return cmd;
        }

        // MainWindow.TryChangeUser: the user's row by UID, its PW checked by Common.VerifyPassword.
        static string[] Login(string uid, string pw)
        {
            // Returns the first six columns on success, so the stored PW never reaches the
            // assertions. Returns null when no active row matches or the password does not verify.
            string[] rval = DBConnection.ExecuteQueryRN(Cmd(
                "SELECT ID AS RVAL1, NAME AS RVAL2, COMPANY AS RVAL3, DEVICE_ID AS RVAL4, (SELECT NAME FROM TB_DEVICE WHERE ID = A.DEVICE_ID) AS RVAL5, DESCRIPTION AS RVAL6, PW AS RVAL7 FROM TB_USER A WHERE UID = @UID AND USE_YN = 'Y';",
                ("UID", uid)), 7);
            return rval != null && Common.VerifyPassword(pw, rval[6]) ? rval[..6] : null;
        }

        [Fact]
        public void LoginFindsTheSeededAdministratorOnlyWithItsPassword()
        {
            // The seeded user with ID 1 reads back as shown, with empty strings for its empty
            // company and description.
            Assert.Equal(new[] { "1", "Administrator", "", "1", "FAIS-01", "" }, Login("admin", "admin"));
            Assert.Null(Login("admin", "wrong"));
            // The stored PW for ID 1 must not contain the login password, which shows it is not
            // kept as plain text.
            Assert.DoesNotContain("admin", DBConnection.ExecuteQueryR1("SELECT PW AS RVAL1 FROM TB_USER WHERE ID = 1;"));
        }

        [Fact]
        public void UserAddedByUserManagementLogsInUntilDeleted()
        {
            string uid = TestDb.Unique("op");
            Assert.True(DBConnection.ExecuteNonQueryTRAN(Cmd(
                "INSERT INTO TB_USER (UID, NAME, PW, COMPANY, DEVICE_ID, DESCRIPTION, CHG_ID, USE_YN) VALUES(@UID, @NAME, @PW, @COMPANY, NULL, @DESCRIPTION, @CHG_ID, 'Y'); ",
                ("UID", uid), ("NAME", "Operator"), ("PW", Common.HashPassword("pw")), ("COMPANY", "ACME"), ("DESCRIPTION", "2:YNYNYNYN"), ("CHG_ID", 1))));
            string[] rval = Login(uid, "pw");
            // Skip(1) drops the generated ID. The NULL DEVICE_ID and its looked-up device name
            // both read as empty strings.
            Assert.Equal(new[] { "Operator", "ACME", "", "", "2:YNYNYNYN" }, rval.Skip(1));
            // Password checks are case-sensitive, so "PW" fails.
            Assert.Null(Login(uid, "PW"));

            // Deleting a user only sets USE_YN to 'N'. The login query filters on 'Y', so the next
            // login returns null.
            Assert.True(DBConnection.ExecuteNonQueryTRAN(Cmd("UPDATE TB_USER SET USE_YN = 'N' WHERE USE_YN = 'Y' AND ID = @ID;", ("ID", int.Parse(rval[0])))));
            Assert.Null(Login(uid, "pw"));

            // A row saved before the passwords were hashed still logs in with its own password.
            Assert.True(DBConnection.ExecuteNonQueryTRAN(Cmd("INSERT INTO TB_USER (UID, NAME, PW, USE_YN) VALUES(@UID, 'Old', 'pw', 'Y');", ("UID", uid))));
            // The same UID can be inserted again because the earlier row is no longer active. Its
            // plain-text PW still verifies.
            Assert.NotNull(Login(uid, "pw"));
            Assert.Null(Login(uid, "wrong"));
        }

        // FrmJigManager.SaveJig: insert_jig, then the ports into TB_JIG_SUB.
        static int SaveJig(string name)
        {
            // insert_jig returns the new jig id as its single result. Numbers are passed as text,
            // and the circular-layout fields are null for this linear holder.
            MySqlCommand jig = Cmd("CALL insert_jig(@NAME, @JIGTYPE_ID, @CONNECTOR_ID, @FERRULE_ID, @PORT_CNT, @POS_X, @POS_Y, @POS_X1F, " +
                                   "@POS_X2F, @POS_Y1F, @DBL_SPC, @OUT_DIAM, @OUT_CNT, @OUT_AOFF, @OUT_ALIST, @IN_DIAM, @IN_CNT, @IN_AOFF, @IN_ALIST, " +
                                   "@MARGIN, @DESCRIPTION, @EDITABLE, @CHG_ID);",
                ("NAME", name), ("JIGTYPE_ID", 1), ("CONNECTOR_ID", 1), ("FERRULE_ID", 1), ("PORT_CNT", 2),
                ("POS_X", "1.50"), ("POS_Y", "2.50"), ("POS_X1F", "0.125"), ("POS_X2F", "0.250"), ("POS_Y1F", "3.00"), ("DBL_SPC", "0.250"),
                ("OUT_DIAM", "1.250"), ("MARGIN", "1.46"), ("OUT_CNT", null), ("OUT_AOFF", null), ("OUT_ALIST", null), ("IN_DIAM", null),
                ("IN_CNT", null), ("IN_AOFF", null), ("IN_ALIST", null), ("DESCRIPTION", "test"), ("EDITABLE", 'Y'), ("CHG_ID", "1"));
            int nJig = int.Parse(DBConnection.ExecuteQueryR1(jig));
            Assert.True(nJig > 0);
            // Two ports with SEQ 1 and 2 get PORT 2 and 1, so the read-back checks ordering by SEQ
            // rather than by PORT.
            for (int i = 0; i < 2; i++)
            {
                Assert.True(DBConnection.ExecuteNonQueryTRAN(Cmd("INSERT INTO TB_JIG_SUB VALUES(@JIG_ID, @SEQ, @PORT, @POS_X, @POS_Y, @REF_VAL);",
                    ("JIG_ID", nJig), ("SEQ", i + 1), ("PORT", 2 - i), ("POS_X", $"{10 + i}.5"), ("POS_Y", "20.5"), ("REF_VAL", "0"))));
            }
            return nJig;
        }

        [Fact]
        public void HolderSavedByInsertJigAndItsPortsIsReadBack()
        {
            string name = TestDb.Unique("Holder");
            int nJig = SaveJig(name);

            // Read back with DATA.refreshData's statements (DataList holds JigItem, whose System.Windows.Point does not load on Linux).
            var row = DBConnection.ExecuteQuery($"SELECT NAME, PORT_CNT, POS_X, POS_X1F, OUT_CNT, (SELECT UID FROM TB_USER WHERE ID = A.CHG_ID) CHG_USER FROM TB_JIG A WHERE USE_YN = 'Y' AND ID = {nJig};").Rows[0];
            // "1.50" reads back as "1.5" and the null OUT_CNT reads back as empty. CHG_ID 1
            // resolves through TB_USER to "admin".
            Assert.Equal((name, "2", "1.5", "0.125", "", "admin"), ((string)row["NAME"], row["PORT_CNT"].ToString(), row["POS_X"].ToString(), row["POS_X1F"].ToString(), row["OUT_CNT"].ToString(), (string)row["CHG_USER"]));
            var ports = DBConnection.ExecuteQuery(string.Format("SELECT SEQ, PORT, POS_X, POS_Y, REF_VAL FROM TB_JIG_SUB WHERE JIG_ID = {0} ORDER BY SEQ; ", nJig)).Rows;
            Assert.Equal(new[] { "1,2,10.5,20.5,0", "2,1,11.5,20.5,0" }, ports.Cast<System.Data.DataRow>().Select(r => string.Join(",", r.ItemArray)));
        }

        [Fact]
        public void HolderTypesStandInTheOrderOfTheHolderManagersPages()
        {
            // RefreshJigTypeList lists DATA.refreshData("JTY"); the page is the list index, SaveJig switches on the ID, FillJigData selects by name.
            var types = DBConnection.ExecuteQuery("SELECT ID, NAME, DESCRIPTION, EDITABLE,  (SELECT UID FROM TB_USER WHERE ID = A.CHG_ID) CHG_USER, CHG_DATE  FROM TB_JIGTYPE A WHERE USE_YN = 'Y' ORDER BY ID; ").Rows;
            // Each of the first 14 rows must have an ID equal to its position plus one and
            // EDITABLE 'N'. Otherwise that slot becomes "?" and the comparison fails. For example,
            // the row at index 2 must have ID 3.
            Assert.Equal(new[] { "Linear uniform", "Linear non uniform", "Circular uniform", "Circular non uniform", "Double circular uniform",
                "Double circular non uniform", "Circular MT", "Circular uniform multiple", "Double circular uniform multiple", "Circular non uniform multiple",
                "Triple circular uniform multiple", "Irregular non uniform", "Irregular non uniform multiple", "Circular MT non uniform" },
                types.Cast<System.Data.DataRow>().Take(14).Select((r, i) => r["ID"].ToString() == $"{i + 1}" && (string)r["EDITABLE"] == "N" ? (string)r["NAME"] : "?"));
        }

        [Fact]
        public void ConnectorsAndFerrulesFillTheHolderManagersCombos()
        {
            // DATA.refreshData("CON") / ("FER") fill cbx_connector / cbx_ferrule; NEW selects connector 4 and ferrule 1, FERRULE_ID 1 is PC, 2 and up APC.
            string combo(string table) => string.Join(",", DBConnection.ExecuteQuery("SELECT ID, NAME, DESCRIPTION, EDITABLE, " +
                " (SELECT UID FROM TB_USER WHERE ID = A.CHG_ID) CHG_USER, CHG_DATE " +
                $" FROM {table} A WHERE USE_YN = 'Y' ORDER BY ID; ").Rows.Cast<System.Data.DataRow>().Select(r => $"{r["ID"]}{r["NAME"]}{r["EDITABLE"]}"));
            Assert.StartsWith("1SCN,2LCN,3FCN,4MPON", combo("TB_CONNECTOR"));
            Assert.StartsWith("1PCN,2APCN", combo("TB_FERRULE"));
        }

        [Fact]
        public void HolderEditUpdatesItsPortsAndDeleteHidesItWithItsProducts()
        {
            // A second holder is saved so the delete can be shown to leave another holder's rows
            // alone.
            int nJig = SaveJig(TestDb.Unique("Holder")), other = SaveJig(TestDb.Unique("Holder"));
            string name = TestDb.Unique("Edited");
            // FrmJigManager.UpdateJig: the holder, then each port by SEQ.
            Assert.True(DBConnection.ExecuteNonQueryTRAN(Cmd("UPDATE TB_JIG SET NAME = @NAME, JIGTYPE_ID = @JIGTYPE_ID, CONNECTOR_ID = @CONNECTOR_ID, FERRULE_ID = @FERRULE_ID, " +
                                    "PORT_CNT = @PORT_CNT, POS_X = @POS_X, POS_Y = @POS_Y, POS_X1F = @POS_X1F, POS_X2F = @POS_X2F, POS_Y1F = @POS_Y1F, " +
                                    "DBL_SPC = @DBL_SPC, OUT_DIAM = @OUT_DIAM, OUT_CNT = @OUT_CNT, OUT_AOFF = @OUT_AOFF, OUT_ALIST = @OUT_ALIST, " +
                                    "IN_DIAM = @IN_DIAM, IN_CNT = @IN_CNT, IN_AOFF = @IN_AOFF, IN_ALIST = @IN_ALIST, MARGIN = @MARGIN, " +
                                    "DESCRIPTION = @DESCRIPTION, CHG_ID = @CHG_ID, CHG_DATE = NOW() WHERE USE_YN = 'Y' AND ID = @ID;",
                ("ID", nJig), ("NAME", name), ("JIGTYPE_ID", 1), ("CONNECTOR_ID", 1), ("FERRULE_ID", 1), ("PORT_CNT", 2), ("POS_X", "1.60"), ("POS_Y", "2.50"),
                ("POS_X1F", "0.000"), ("POS_X2F", "0.000"), ("POS_Y1F", "0.000"), ("DBL_SPC", "0.000"), ("OUT_DIAM", "0.000"), ("OUT_CNT", 0), ("OUT_AOFF", "0.00"),
                ("OUT_ALIST", null), ("IN_DIAM", "0.000"), ("IN_CNT", 0), ("IN_AOFF", "0.00"), ("IN_ALIST", null), ("MARGIN", "1.46"), ("DESCRIPTION", "edited"), ("CHG_ID", "1"))));
            // Only the port with SEQ 2 is changed; the port with SEQ 1 must read back unchanged.
            Assert.True(DBConnection.ExecuteNonQueryTRAN(Cmd("UPDATE TB_JIG_SUB SET PORT = @PORT, POS_X = @POS_X, POS_Y = @POS_Y, REF_VAL = @REF_VAL WHERE JIG_ID = @JIG_ID AND SEQ = @SEQ;",
                ("JIG_ID", nJig), ("SEQ", 2), ("PORT", 1), ("POS_X", 12.5), ("POS_Y", 21.5), ("REF_VAL", 1))));
            // "1.60" reads back as 1.6 under the new name.
            Assert.Equal($"{name},1.6", string.Join(",", DBConnection.ExecuteQuery($"SELECT NAME, POS_X FROM TB_JIG A WHERE USE_YN = 'Y' AND ID = {nJig};").Rows[0].ItemArray));
            Assert.Equal(new[] { "1,2,10.5,20.5,0", "2,1,12.5,21.5,1" }, DBConnection.ExecuteQuery($"SELECT SEQ, PORT, POS_X, POS_Y, REF_VAL FROM TB_JIG_SUB WHERE JIG_ID = {nJig} ORDER BY SEQ; ")
                .Rows.Cast<System.Data.DataRow>().Select(r => string.Join(",", r.ItemArray)));

            // FrmJigManager.DeleteJig: the holder and the products under it, no other holder's.
            DBConnection.ExecuteNonQuery($"INSERT INTO TB_PRODUCT (NAME, JIG_ID, VENDOR_ID) VALUES ('P', {nJig}, 1), ('P', {other}, 1);");
            // Both UPDATE statements go in one command, so ExecuteNonQueryTRAN applies them
            // together.
            MySqlCommand delete = Cmd("UPDATE TB_JIG SET USE_YN = 'N' WHERE USE_YN = 'Y' AND ID = @ID; " +
                                      "UPDATE TB_PRODUCT SET USE_YN = 'N' WHERE USE_YN = 'Y' AND JIG_ID = @ID;", ("ID", nJig));
            Assert.True(DBConnection.ExecuteNonQueryTRAN(delete));
            string live = $"SELECT (SELECT COUNT(*) FROM TB_JIG WHERE USE_YN = 'Y' AND ID IN ({nJig}, {other})), (SELECT GROUP_CONCAT(JIG_ID) FROM TB_PRODUCT WHERE USE_YN = 'Y' AND JIG_ID IN ({nJig}, {other}));";
            // "1,<other>" means one holder is still live, and GROUP_CONCAT lists only the other
            // holder's product.
            Assert.Equal($"1,{other}", string.Join(",", DBConnection.ExecuteQuery(live).Rows[0].ItemArray));
        }

        [Fact]
        public void VendorDeleteHidesItsProductsAndDeviceDeleteRemovesItsCorrections()
        {
            // FrmVendorMgmt: the vendor as SaveSetting adds it, then DeleteSetting's delete_vendor.
            string vendor = TestDb.Unique("Vendor");
            Assert.True(DBConnection.ExecuteNonQueryTRAN(Cmd("INSERT INTO TB_VENDOR (NAME, DESCRIPTION, CHG_ID, USE_YN) VALUES(@NAME, @DESCRIPTION, @CHG_ID, 'Y'); ",
                ("NAME", vendor), ("DESCRIPTION", "test"), ("CHG_ID", 1))));
            int nVen = int.Parse(DBConnection.ExecuteQueryR1(Cmd("SELECT ID AS RVAL1 FROM TB_VENDOR WHERE NAME = @NAME;", ("NAME", vendor))));
            // The third product belongs to a vendor id one million higher, so delete_vendor must
            // leave it live.
            DBConnection.ExecuteNonQuery($"INSERT INTO TB_PRODUCT (NAME, JIG_ID, VENDOR_ID) VALUES ('{vendor}', 1, {nVen}), ('{vendor}', 1, {nVen}), ('{vendor}', 1, {nVen + 1000000});");
            // delete_vendor returns "1", and afterwards only the foreign product's VENDOR_ID is
            // listed.
            Assert.Equal("1", DBConnection.ExecuteQueryR1(Cmd("CALL delete_vendor(@ID);", ("ID", nVen))));
            Assert.Equal($"{nVen + 1000000}", DBConnection.ExecuteQueryR1(Cmd("SELECT GROUP_CONCAT(VENDOR_ID) AS RVAL1 FROM TB_PRODUCT WHERE USE_YN = 'Y' AND NAME = @NAME;", ("NAME", vendor))));

            // FrmDeviceMgmt.DeleteSetting: delete_device, then the corrections (PRC) are read again.
            int[] devices = Enumerable.Range(0, 2).Select(_ => int.Parse(DBConnection.ExecuteQueryR1(Cmd("CALL insert_device(@NAME, @DESCRIPTION, @CHG_ID); ",
                ("NAME", TestDb.Unique("Device")), ("DESCRIPTION", "test"), ("CHG_ID", 1))))).ToArray();
            foreach (int device in devices)
            {
                // insert_product_cor returns "1" for each of the two devices' correction rows on
                // product 1.
                Assert.Equal("1", DBConnection.ExecuteQueryR1(Cmd("CALL insert_product_cor(@PRODUCT_ID, @DEVICE_ID, @CORR_X, @CORR_Y, @CORR_Z, @LED); ",
                    ("PRODUCT_ID", 1), ("DEVICE_ID", device), ("CORR_X", "0.1"), ("CORR_Y", "0.2"), ("CORR_Z", "0.3"), ("LED", 50))));
            }
            Assert.Equal("1", DBConnection.ExecuteQueryR1(Cmd("CALL delete_device(@ID);", ("ID", devices[0]))));
            string prc = $"SELECT PRODUCT_ID, DEVICE_ID, CORR_X, CORR_Y, CORR_Z, LED  FROM TB_PRODUCT_COR WHERE DEVICE_ID IN ({devices[0]}, {devices[1]}) ORDER BY PRODUCT_ID, DEVICE_ID; ";
            // The query has no USE_YN filter, so deleting the first device removes its correction
            // row outright, and only the second device's row remains.
            Assert.Equal(new[] { devices[1].ToString() }, DBConnection.ExecuteQuery(prc).Rows.Cast<System.Data.DataRow>().Select(r => r["DEVICE_ID"].ToString()));
        }

        /// <summary>
        /// Builds one zone row with fixed values. The unused defect and scratch limits are null.
        /// </summary>
        static MySqlCommand ProfileSub(int id, int zone) => Cmd(
            "CALL insert_profile_sub(@PROFILE_ID, @ZONE, @NAME, @COLOR, @INNER_DIAM, @OUTER_DIAM, @DEF_MAX_DIAM, @DEF_MAX_NUM, @DEF_MIN_DIAM, @SCR_MAX_NUM, @SCR_MAX_WID, @SCR_MIN_WID); ",
            ("PROFILE_ID", id), ("ZONE", zone), ("NAME", $"Zone{zone}"), ("COLOR", "#FF0000"), ("INNER_DIAM", "0"), ("OUTER_DIAM", "25"),
            ("DEF_MAX_DIAM", "3"), ("DEF_MAX_NUM", null), ("DEF_MIN_DIAM", null), ("SCR_MAX_NUM", "0"), ("SCR_MAX_WID", null), ("SCR_MIN_WID", null));

        [Fact]
        public void ProfileUpdateClearsItsZonesAndDeleteHidesIt()
        {
            // As FrmProfileSetup saves it with the interferometer off: the region and angle fields are empty.
            string name = TestDb.Unique("Profile");
            // The same fields serve both insert and update. NAME and EDITABLE are appended only
            // for insert_profile, and ID only for update_profile.
            var fields = new (string, object)[] { ("FIBERTYPE_ID", 1), ("CORE", "9"), ("CLADDING", "125"), ("ZONE_CNT", 2), ("CONN_TYPE", 0),
                ("APC_TYPE", 0), ("FIT_REG", ""), ("EXT_REG", ""), ("AVG_REG", ""), ("APC_ANGLE", ""), ("DESCRIPTION", "test[DK]"), ("CHG_ID", 1) };
            int id = int.Parse(DBConnection.ExecuteQueryR1(Cmd("CALL insert_profile(@NAME, @FIBERTYPE_ID, @CORE, @CLADDING, @ZONE_CNT, @CONN_TYPE, @APC_TYPE, @FIT_REG, @EXT_REG, @AVG_REG, @APC_ANGLE, @DESCRIPTION, @EDITABLE, @CHG_ID);",
                fields.Append(("NAME", name)).Append(("EDITABLE", 'Y')).ToArray())));
            Assert.True(id > 0);
            // Each new zone returns "1". Inserting zone 2 a second time returns "-1".
            Assert.Equal("1", DBConnection.ExecuteQueryR1(ProfileSub(id, 1)));
            Assert.Equal("1", DBConnection.ExecuteQueryR1(ProfileSub(id, 2)));
            Assert.Equal("-1", DBConnection.ExecuteQueryR1(ProfileSub(id, 2)));
            Assert.Equal("1", DBConnection.ExecuteQueryR1(Cmd("CALL insert_profile_intf(@PROFILE_ID, @SEQ, @VMIN, @VMAX, @USE_YN); ",
                ("PROFILE_ID", id), ("SEQ", 1), ("VMIN", "5.0"), ("VMAX", "25.0"), ("USE_YN", "Y"))));

            string update = "CALL update_profile(@ID, @FIBERTYPE_ID, @CORE, @CLADDING, @ZONE_CNT, @CONN_TYPE, @APC_TYPE, @FIT_REG, @EXT_REG, @AVG_REG, @APC_ANGLE, @DESCRIPTION, @CHG_ID);";
            // update_profile returns the profile id and clears the zones. That is why zone 1 can
            // be inserted again with result "1".
            Assert.Equal(id.ToString(), DBConnection.ExecuteQueryR1(Cmd(update, fields.Append(("ID", id)).ToArray())));
            Assert.Equal("1", DBConnection.ExecuteQueryR1(ProfileSub(id, 1)));

            string zones = string.Format("SELECT ZONE, NAME, COLOR, INNER_DIAM, OUTER_DIAM, " +
                                         "DEF_MAX_DIAM, DEF_MAX_NUM, DEF_MIN_DIAM, " +
                                         "SCR_MAX_NUM, SCR_MAX_WID, SCR_MIN_WID " +
                                         "FROM TB_PROFILE_SUB WHERE PROFILE_ID = {0} ORDER BY ZONE; ", id);
            // Only the re-inserted zone 1 is left. Its null columns read as empty.
            Assert.Equal(new[] { "1,Zone1,#FF0000,0,25,3,,,0,," }, DBConnection.ExecuteQuery(zones).Rows.Cast<System.Data.DataRow>().Select(r => string.Join(",", r.ItemArray)));
            var prf = DBConnection.ExecuteQuery($"SELECT FIT_REG, APC_ANGLE, DESCRIPTION FROM TB_PROFILE WHERE ID = {id};").Rows[0];
            Assert.Equal(("", "", "test[DK]"), (prf["FIT_REG"].ToString(), prf["APC_ANGLE"].ToString(), (string)prf["DESCRIPTION"]));
            // The interferometer range row survives the update.
            Assert.Equal(1, DBConnection.ExecuteQuery($"SELECT SEQ, VMIN, VMAX, USE_YN FROM TB_PROFILE_INTF WHERE PROFILE_ID = {id} ORDER BY SEQ; ").Rows.Count);

            // An unknown id such as -5 makes update_profile return "-1".
            Assert.Equal("-1", DBConnection.ExecuteQueryR1(Cmd(update, fields.Append(("ID", -5)).ToArray())));
            Assert.Equal("1", DBConnection.ExecuteQueryR1(Cmd("CALL delete_profile(@ID);", ("ID", id))));
            Assert.Equal(0, DBConnection.ExecuteQuery($"SELECT ID FROM TB_PROFILE A WHERE USE_YN = 'Y' AND ID = {id};").Rows.Count);
        }

        [Fact]
        public void UpdatePositionStoresTheStageHomeTheProgramReadsAtStart()
        {
            // The new device id is placed in Appenv._device_id. The read-back query filters on
            // that id, showing that UpdatePosition writes under it.
            Appenv._device_id = int.Parse(DBConnection.ExecuteQueryR1(Cmd("CALL insert_device(@NAME, @DESCRIPTION, @CHG_ID); ",
                ("NAME", TestDb.Unique("Device")), ("DESCRIPTION", "test"), ("CHG_ID", 1))));
            string read = $"SELECT POS_VAL AS RVAL1 FROM TB_POSITION WHERE DEVICE_ID = {Appenv._device_id} AND CODE = 1;";
            // Before any update, code 1 has no row for the new device, and ExecuteQueryR1 returns
            // an empty string.
            Assert.Equal(string.Empty, DBConnection.ExecuteQueryR1(read));

            DATA.UpdatePosition(1, "1.00000,2.00000,3.00000");
            DATA.UpdatePosition(1, "4.00000,5.00000,6.00000");
            // After two updates, the later value is what reads back.
            Assert.Equal("4.00000,5.00000,6.00000", DBConnection.ExecuteQueryR1(read));

            // A parameterized write tells its caller whether it reached the database (WriteLogData's statement).
            MySqlCommand log = Cmd("INSERT INTO TB_LOG (DEVICE_ID, BEHAVIOR) VALUES(@DEVICE_ID, @BEHAVIOR);", ("DEVICE_ID", Appenv._device_id), ("BEHAVIOR", "[T] test"));
            Assert.True(DBConnection.ExecuteNonQuery(log));
            // Pointing the connection at port 1 makes the same write fail, and ExecuteNonQuery
            // reports false instead of throwing.
            DBConnection.oradb = TestDb.Connection.Replace("Port=3306", "Port=1");
            Assert.False(DBConnection.ExecuteNonQuery(log));
        }

        [Fact]
        public void HistoryOfAMeasurementIsSavedWithItsPorts()
        {
            // The 14-digit timestamp and a random device id between 100000 and 199999 keep this
            // run's rows apart from others.
            string sdt = DateTime.Now.ToString("yyyyMMddHHmmss");
            int device = 100000 + Random.Shared.Next(100000);
            Assert.Equal("1", DBConnection.ExecuteQueryR1(Cmd("CALL insert_history(@SDT, @DEVICE_ID, @PN, @SN, @PROFILE_ID, @LENSTYPE_ID, @WN, @DESCRIPTION, @CHG_ID); ",
                ("SDT", sdt), ("DEVICE_ID", device), ("PN", 1), ("SN", "SN001"), ("PROFILE_ID", 1), ("LENSTYPE_ID", 11), ("WN", "LOT1"), ("DESCRIPTION", "FAIS-01"), ("CHG_ID", 1))));
            // insert_history_sub is called twice with the same key. The counts below are each 1,
            // so the repeated call adds no second row.
            foreach (string proc in new[] { "insert_history_sub", "insert_history_sub_intf", "insert_history_sub" })
            {
                Assert.Equal("1", DBConnection.ExecuteQueryR1(Cmd($"CALL {proc}(@SDT, @DEVICE_ID, @PN, @SLOT, @PORT, @RETRY, @VAL, @PF, @WN);",
                    ("SDT", sdt), ("DEVICE_ID", device), ("PN", 1), ("SLOT", 1), ("PORT", 3), ("RETRY", 0), ("VAL", "1,12.30/2,0.50/"), ("PF", "P"), ("WN", "LOT1"))));
            }

            var rows = DBConnection.ExecuteQuery($"SELECT (SELECT COUNT(*) FROM TB_HISTORY WHERE DEVICE_ID = {device}) H, " +
                $"(SELECT COUNT(*) FROM TB_HISTORY_SUB WHERE DEVICE_ID = {device}) S, (SELECT COUNT(*) FROM TB_HISTORY_SUB_INTF WHERE DEVICE_ID = {device}) I;").Rows[0];
            Assert.Equal(("1", "1", "1"), (rows["H"].ToString(), rows["S"].ToString(), rows["I"].ToString()));

            // FrmHistory: the day's measurements of the device, and a 3D one's (LENSTYPE_ID >= 10) ports from TB_HISTORY_SUB_INTF.
            var found = DBConnection.ExecuteQuery(Cmd("SELECT SDT, DEVICE_ID, (SELECT NAME FROM TB_PRODUCT WHERE ID = A.PN) PN_NAME, SN, PROFILE_ID, LENSTYPE_ID, WN, DESCRIPTION, " +
                         " (SELECT UID FROM TB_USER WHERE ID = A.CHG_ID) CHG_USER, CHG_DATE " +
                         " FROM TB_HISTORY A WHERE SDT BETWEEN @SDT_FROM AND @SDT_TO  AND DEVICE_ID = @DEVICE_ID  AND SN LIKE @SN  ORDER BY SDT DESC, DEVICE_ID LIMIT 1000;",
                ("SDT_FROM", sdt[..8] + "000000"), ("SDT_TO", sdt[..8] + "235959"), ("DEVICE_ID", device), ("SN", "%N00%"))).Rows;
            // The one row found carries LENSTYPE_ID 11, and its CHG_ID resolves to admin.
            Assert.Equal(($"{sdt},11,admin", 1), ($"{found[0]["SDT"]},{found[0]["LENSTYPE_ID"]},{found[0]["CHG_USER"]}", found.Count));
            var ports = DBConnection.ExecuteQuery(Cmd("SELECT SDT, DEVICE_ID, PN, SLOT, PORT, RETRY, VAL, PF, WN FROM TB_HISTORY_SUB_INTF  WHERE SDT = @SDT AND DEVICE_ID = @DEVICE_ID ORDER BY SLOT, PORT;",
                ("SDT", sdt), ("DEVICE_ID", device))).Rows;
            // Ports come back ordered by SLOT and PORT, so the first row is slot 1, port 3, marked
            // "P".
            Assert.Equal("1,3,P", $"{ports[0]["SLOT"]},{ports[0]["PORT"]},{ports[0]["PF"]}");
        }
    }
}
