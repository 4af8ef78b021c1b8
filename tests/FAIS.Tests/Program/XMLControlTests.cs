/*
 * Gives each test its own temporary HomeDir holding a copy of FAIS.xml, then reads and writes
 * through XMLControl. A second XMLControl made after a write sees the new value in that file. This
 * shows that WriteConfig and AppendConfig change the file, and it shows what ReadConfig returns
 * for a key that is not there.
 */
using WelraRex;
using Xunit;

namespace FAIS.Tests.Program
{
    // XMLControl on a copy of the shipped config/FAIS.xml, at the path the program uses ({HomeDir}\config\FAIS.xml).
    [Collection("Appenv")]
    public class XMLControlTests
    {
        static XMLControl ShippedCopy()
        {
            // Appenv.HomeDir must be set before XMLControl is constructed, because the file path
            // is built from it.
            Appenv.HomeDir = Path.Combine(Path.GetTempPath(), "fais-" + Guid.NewGuid().ToString("N"));
            // The backslashes are kept exactly as the program writes them, so the same string is
            // opened. The Path calls create whatever directory that string resolves under.
            string file = $"{Appenv.HomeDir}\\config\\FAIS.xml";
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "config", "FAIS.xml"), file);
            return new XMLControl();
        }

        [Fact]
        public void ShippedSettingsHoldWhatTheStartParsesAndPointHere()
        {
            XMLControl xml = ShippedCopy();
            // Parsing throws, failing the test, if a value the start needs is not numeric.
            double.Parse(xml.ReadConfig("AutoStage", "StartHeight"));
            int.Parse(xml.ReadConfig("Scope", "JigType"));
            int.Parse(xml.ReadConfig("Scope", "FiberType"));
            Assert.Equal(2, xml.ReadConfig("Scope", "Gb").Split(',').Length);
            Assert.Equal(2, xml.ReadConfig("Scope", "At").Split(',').Length);
            Assert.Equal("127.0.0.1", xml.ReadConfig("Automation", "AutoIp"));
            Assert.Equal(TestDb.Connection, xml.ReadConfig("Database", "Connection"));
        }

        [Fact]
        public void WriteChangesAKeyAndAMissingKeyIsAppended()
        {
            XMLControl xml = ShippedCopy();
            Assert.True(xml.WriteConfig("AutoStage", "Home", "1.00,2.00,0.0"));
            Assert.Equal("1.00,2.00,0.0", new XMLControl().ReadConfig("AutoStage", "Home"));

            // A key that is not in the file reads as an empty string.
            Assert.Equal(string.Empty, xml.ReadConfig("Inspection", "DelayPort1"));
            Assert.True(xml.WriteConfig("Inspection", "DelayPort1", "300"));
            // WriteConfig returns true for a missing key, yet nothing is written. AppendConfig is
            // the call that adds it.
            Assert.Equal(string.Empty, xml.ReadConfig("Inspection", "DelayPort1"));
            Assert.True(xml.AppendConfig("Inspection", "DelayPort1", "300"));
            Assert.Equal("300", new XMLControl().ReadConfig("Inspection", "DelayPort1"));
        }
    }
}
