using System.Windows;

namespace WelraRex
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Before MainWindow loads: the database connection, from the setting that ships in config\FAIS.xml
            // (Appenv.HomeDir, the program's folder, is where XMLControl finds that file).
            DBConnection.oradb = new XMLControl().ReadConfig("Database", "Connection");
            // Called last, so Startup handlers already see DBConnection.oradb set.
            base.OnStartup(e);
        }
    }
}
