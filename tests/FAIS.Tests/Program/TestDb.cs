using WelraRex;

namespace FAIS.Tests.Program
{
    // The database the tests use: this machine's MariaDB, loaded with WelraRex/db/fais.sql (.ci/run makes it).
    static class TestDb
    {
        public const string Connection = "Server=127.0.0.1;Port=3306;Database=fais;User ID=fais;Password=fais";

        public static void Use()
        {
            // Every later DBConnection use in the process goes to this database, so call this
            // before any database test.
            DBConnection.oradb = Connection;
        }

        // A name no earlier run has left in the database.
        public static string Unique(string name) => $"{name} {Guid.NewGuid():N}";
    }
}
