using MySqlConnector;
using SolvoDor.Data;
using WelraRex;
using Xunit;

namespace FAIS.Tests.Program
{
    // DATA.refreshData loading the DataList caches. DataList builds a List<JigItem>, and JigItem holds a
    // System.Windows.Point: this runs only where WindowsBase's Point can be loaded.
    [Collection("Appenv")]
    public class RefreshDataTests
    {
        [Fact]
        public void RefreshDataFillsTheCachesWithGradesAndWithoutDeletedRows()
        {
            TestDb.Use();
            string uid = TestDb.Unique("sv");
            MySqlCommand cmd = new MySqlCommand { CommandText = "INSERT INTO TB_USER (UID, NAME, PW, COMPANY, DEVICE_ID, DESCRIPTION, CHG_ID, USE_YN) VALUES(@UID, @NAME, @PW, @COMPANY, NULL, @DESCRIPTION, @CHG_ID, 'Y'); " };
            foreach (var (n, v) in new (string, object)[] { ("UID", uid), ("NAME", "Supervisor"), ("PW", "pw"), ("COMPANY", ""), ("DESCRIPTION", "2:YNYNYNYN"), ("CHG_ID", 1) })
                cmd.Parameters.AddWithValue(n, v);
            Assert.True(DBConnection.ExecuteNonQueryTRAN(cmd));

            DATA.refreshData("USR");
            UserItem admin = DataList.userList.Find(u => u.id == 1);
            UserItem sv = DataList.userList.Find(u => u.uid == uid);
            Assert.Equal((1, "Administrator", "YYYYYYYY", "FAIS-01"), (admin.grade, admin.grade_name, admin.permission, admin.device_name));
            Assert.Equal((2, "Supervisor", "YNYNYNYN", "admin"), (sv.grade, sv.grade_name, sv.permission, sv.chg_user));

            cmd = new MySqlCommand { CommandText = "UPDATE TB_USER SET USE_YN = 'N' WHERE USE_YN = 'Y' AND ID = @ID;" };
            cmd.Parameters.AddWithValue("ID", sv.id);
            Assert.True(DBConnection.ExecuteNonQueryTRAN(cmd));
            DATA.refreshData("USR");
            DATA.refreshData("DEV");
            DATA.refreshData("FTY");
            Assert.DoesNotContain(DataList.userList, u => u.uid == uid);
            Assert.Contains(DataList.deviceList, d => d.id == 1 && d.name == "FAIS-01");
            Assert.Contains(DataList.fibertypeList, f => f.name == "SINGLE" && !f.editable);
        }
    }
}
