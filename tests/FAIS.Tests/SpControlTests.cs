/*
 * Starts socat to link two pseudo-terminals in a temporary directory. SpControl opens the stage
 * end, while the test opens the controller end with SerialPort and plays the device. The state
 * event carries 1 on open, 0 on stop and -1 when a port cannot be opened. The data event fires
 * once per reply line. Each test gets its own socat, because xUnit makes a new instance per test
 * and Dispose kills it.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Ports;
using SolvoDor.Comm;
using Xunit;

namespace FAIS.Tests
{
    // SpControl over a pair of linked pseudo-terminals made by socat: the test holds the controller's end.
    public class SpControlTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory("fais-pty").FullName;
        readonly Process socat;
        readonly string stagePort, controllerPort;

        public SpControlTests()
        {
            stagePort = Path.Combine(dir, "stage");
            controllerPort = Path.Combine(dir, "controller");
            socat = Process.Start("socat", $"pty,raw,echo=0,link={stagePort} pty,raw,echo=0,link={controllerPort}");
            // This polls up to 100 × 50 ms = 5 s for socat to create both links.
            for (int i = 0; i < 100 && !(File.Exists(stagePort) && File.Exists(controllerPort)); i++) Thread.Sleep(50);
        }

        public void Dispose()
        {
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SendsCommandLineAndRaisesDataEventPerReplyLine()
        {
            var states = new BlockingCollection<int>();
            var lines = new BlockingCollection<string>();
            var sp = new SpControl(115200, false);
            sp.OnStateChangeHandler += (s, e) => states.Add(e.State);
            sp.OnDataReceivedHandler += (s, e) => lines.Add(e.Msg);

            // With NewLine "\n", ReadLine returns the command without its newline.
            using var controller = new SerialPort(controllerPort, 115200) { NewLine = "\n", ReadTimeout = 5000 };
            controller.Open();
            sp.Start(stagePort, true);
            Assert.True(states.TryTake(out int opened, 5000));
            Assert.Equal(1, opened);

            sp.SendCommand("mot:dri:pos?\n");
            Assert.Equal("mot:dri:pos?", controller.ReadLine());

            // The reply arrives as one line ending in \r\n and a second line split across two
            // writes. Exactly two events must follow, with no \r and the split line joined.
            controller.Write("I,1055,MCTRL\r\nP,1.5");
            controller.Write(",2\n");
            Assert.True(lines.TryTake(out string first, 5000));
            Assert.True(lines.TryTake(out string second, 5000));
            Assert.Equal(new[] { "I,1055,MCTRL", "P,1.5,2" }, new[] { first, second });

            sp.Stop(true);
            Assert.True(states.TryTake(out int closed, 5000));
            Assert.Equal(0, closed);
        }

        [Fact]
        public void PortThatCannotOpenReportsFailure()
        {
            // 99 marks that no state event has been seen. The check right after Start expects the
            // failure event to have been raised by the time Start returns.
            int state = 99;
            var sp = new SpControl(115200, false);
            sp.OnStateChangeHandler += (s, e) => state = e.State;
            sp.Start(Path.Combine(dir, "none"), true);
            Assert.Equal(-1, state);
        }
    }
}
