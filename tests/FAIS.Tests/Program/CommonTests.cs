/*
 * Checks that a 5000-character text encrypted by Common.EncryptString decrypts back whole with the
 * same password.
 */
using WelraRex;
using Xunit;

namespace FAIS.Tests.Program
{
    public class CommonTests
    {
        [Fact]
        public void DecryptStringGivesBackALongTextWhole()
        {
            string text = new string('x', 5000) + "end";
            Assert.Equal(text, Common.DecryptString(Common.EncryptString(text, "pw"), "pw"));
        }
    }
}
