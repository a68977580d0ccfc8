/*
 * The tests drive a SeriellPortTester window through its controls, which they find by name, and
 * they read its static serial port by reflection. Bytes sent by the buttons are read back from the
 * SERIAL_DEVICE file. Bytes written to that file reach the window once Raise invokes the port's
 * event method. A socat process makes a second port pair on demand, so a port can appear in the
 * list or vanish while chosen. xUnit builds a new instance, and so a new form, for each test.
 * Dispose closes that form, the shared port if it is still open, and any second pair.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

// The window's port is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SeriellTestProgramm.Tests
{
    // Runs under stubs/serial-device.sh: /dev/ttyUSB0 is the program's end of the device stand-in,
    // SERIAL_DEVICE its device end.
    public class SeriellPortTesterTests : IDisposable
    {
        const string StandIn = "/dev/ttyUSB0";
        const string SecondPort = "/dev/ttyUSB1";
        static readonly string NL = Environment.NewLine;
        /// <summary>
        /// SendButtons write fixed bytes; LineButtons adds btnRtsOn and is the set whose Enabled
        /// state follows open and closed.
        /// </summary>
        static readonly string[] SendButtons = { "btnCitizenOpen", "btnStarOpen", "btnEpsonOpen", "btnProtoOpen", "btnDumpFirmware", "btnEpsonSatusBack" };
        static readonly string[] LineButtons = SendButtons.Append("btnRtsOn").ToArray();

        readonly SeriellPortTester form = new SeriellPortTester();
        Process secondPair;

        public void Dispose()
        {
            form.Dispose();
            // The port is static, so it outlives the form; if it stayed open here, the next test
            // would find it still open.
            if (Port.IsOpen)
                Port.Close();
            if (secondPair != null)
                StopSecondPair();
        }

        /// <summary>
        /// The field is read on every use, so after a refresh it yields whatever port object the
        /// window now holds, which the refresh test compares with Assert.Same and Assert.NotSame.
        /// </summary>
        static SerialPort Port => (SerialPort)typeof(SeriellPortTester).GetField("serialPort1", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// Find searches nested controls too, and Single throws if the name is missing or appears
        /// twice.
        /// </summary>
        T Find<T>(string name) where T : Control => (T)form.Controls.Find(name, true).Single();
        string TextOf(string name) => Find<Control>(name).Text;
        void Click(string name) => Find<Button>(name).PerformClick();
        /// <summary>
        /// Setting SelectedItem raises the combo box's change event only when the selection
        /// actually changes.
        /// </summary>
        void Choose(string port) => Find<ComboBox>("comboBox1").SelectedItem = port;
        string[] Listed() => Find<ComboBox>("comboBox1").Items.Cast<string>().ToArray();

        void ShowAndOpenStandIn()
        {
            // The form must be shown first so that its Load has filled the list before Choose
            // picks from it.
            form.Show();
            Choose(StandIn);
            Click("btnOpen");
        }

        void AssertClosed()
        {
            Assert.False(Port.IsOpen);
            Assert.Equal("closed", TextOf("lblStatus"));
            Assert.Equal(Color.Red, Find<Panel>("panel1").BackColor);
            Assert.All(LineButtons, b => Assert.False(Find<Button>(b).Enabled));
        }

        void StartSecondPair()
        {
            // socat links one pseudo-terminal to SecondPort; the loop polls every 50 ms until that
            // link exists.
            secondPair = Process.Start("socat", "pty,raw,echo=0,link=" + SecondPort + " pty,raw,echo=0");
            while (!File.Exists(SecondPort))
                Thread.Sleep(50);
        }

        void StopSecondPair()
        {
            // The process is killed by id, then awaited through the Process object, so the pair
            // has ended before the test goes on.
            Process.Start("kill", secondPair.Id.ToString()).WaitForExit();
            secondPair.WaitForExit();
            secondPair = null;
        }

        static FileStream DeviceEnd() =>
            new FileStream(Environment.GetEnvironmentVariable("SERIAL_DEVICE"), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);

        static byte[] Read(Stream device, int count)
        {
            var data = new byte[count];
            // A single Read may return fewer bytes than asked, so the loop continues at offset n;
            // for count 5, a first Read of 2 leaves 3 to read at offset 2. Running on a task lets
            // Wait bound a read that would otherwise block.
            var reading = Task.Run(() => { for (int n = 0; n < count; ) n += device.Read(data, n, count - n); });
            Assert.True(reading.Wait(2000), "too few bytes arrived at the device end");
            return data;
        }

        // Mono never raises DataReceived or PinChanged; this does the host's part, on an event thread
        // of its own. That thread must come back while the window's thread is busy, as it is in a
        // Close that waits for the event thread; then the window's thread runs what was posted.
        static void Raise(Type argsType, object change)
        {
            // The args are built through a non-public constructor that takes the change value.
            var args = Activator.CreateInstance(argsType, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { change }, null);
            // Picks the OnDataReceived overload whose parameter type is argsType and invokes it on
            // the current port.
            var raising = Task.Run(() => typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { argsType }, null)
                .Invoke(Port, new[] { args }));
            Assert.True(raising.Wait(2000), "the event thread waits for the window's thread");
            // DoEvents runs what the handler posted to the window's thread, so the asserts see the
            // updated controls.
            Application.DoEvents();
        }

        void AssertLines(bool cd, bool cts, bool dsr)
        {
            // CtsChanged only triggers the handler; the expected values cover the CD, CTS and DSR
            // checkboxes as they stand afterwards.
            Raise(typeof(SerialPinChangedEventArgs), SerialPinChange.CtsChanged);
            Assert.Equal(new[] { cd, cts, dsr }, new[] { "checkBoxCD", "checkBoxCTS", "checkBoxDSR" }.Select(c => Find<CheckBox>(c).Checked));
        }

        [Fact]
        public void TheProgramOpensTheWindowAndBeendenEndsIt()
        {
            bool closed = false;
            // Application.Run blocks this thread, so this timer on the same thread clicks Datei,
            // then Beenden. If the form is not disposed, ExitThread ends the loop so that Invoke
            // returns and the assert fails instead of hanging.
            var timer = new System.Windows.Forms.Timer { Interval = 200, Enabled = true };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                var opened = Application.OpenForms.OfType<SeriellPortTester>().Single();
                var datei = (ToolStripMenuItem)((MenuStrip)opened.Controls.Find("menuStrip1", true).Single()).Items["dateiToolStripMenuItem"];
                datei.DropDownItems["beendenToolStripMenuItem"].PerformClick();
                closed = opened.IsDisposed;
                if (!closed)
                    Application.ExitThread();
            };
            typeof(SeriellPortTester).Assembly.EntryPoint.Invoke(null, null);
            Assert.True(closed);
        }

        [Fact]
        public void LoadListsThePortsSortedAndStartsClosed()
        {
            form.Show();
            var listed = Listed();
            // The expected order is GetPortNames sorted by the default string comparer.
            Assert.Equal(SerialPort.GetPortNames().OrderBy(n => n), listed);
            Assert.Contains(StandIn, listed);
            Assert.Equal(0, Find<ComboBox>("comboBox1").SelectedIndex);
            Assert.Equal(listed[0], TextOf("label2"));
            AssertClosed();
            // label10 shows the RTS and DTR states as 0 or 1.
            Assert.Equal("RTS 0 DTR 0", TextOf("label10"));
        }

        [Fact]
        public void RefreshRebuildsTheListAndThePortOnlyWhileClosed()
        {
            ShowAndOpenStandIn();
            var port = Port;
            StartSecondPair();
            Click("btnRefreshSelectBox");
            // While the port is open, a refresh keeps both the list and the port object.
            Assert.DoesNotContain(SecondPort, Listed());
            Assert.Same(port, Port);

            // A second click on btnOpen closes the port, since the button toggles.
            Click("btnOpen");
            Click("btnRefreshSelectBox");
            Assert.Contains(SecondPort, Listed());
            Assert.Equal(0, Find<ComboBox>("comboBox1").SelectedIndex);
            Assert.NotSame(port, Port);
        }

        [Fact]
        public void ChoosingAPortShowsItAndClosesTheOpenOne()
        {
            StartSecondPair();
            ShowAndOpenStandIn();
            // Choosing another port while one is open closes the open one.
            Choose(SecondPort);
            Assert.Equal(SecondPort, TextOf("label2"));
            AssertClosed();
        }

        [Fact]
        public void OpenAndCloseSwitchStatusPanelButtonsAndLines()
        {
            ShowAndOpenStandIn();
            Assert.True(Port.IsOpen);
            // Expected settings are 9600 baud, no parity, 8 data bits and 1 stop bit.
            Assert.Equal(new object[] { StandIn, 9600, Parity.None, 8, StopBits.One },
                new object[] { Port.PortName, Port.BaudRate, Port.Parity, Port.DataBits, Port.StopBits });
            Assert.Equal("open", TextOf("lblStatus"));
            Assert.Equal("schliessen", TextOf("btnOpen"));
            Assert.Equal(Color.Green, Find<Panel>("panel1").BackColor);
            Assert.All(LineButtons, b => Assert.True(Find<Button>(b).Enabled));
            // Opening sets DTR, so the label reads RTS 0 DTR 1.
            Assert.Equal("RTS 0 DTR 1", TextOf("label10"));

            Click("btnOpen");
            AssertClosed();
            Assert.Equal("RTS 0 DTR 0", TextOf("label10"));
        }

        [Fact]
        public void APortThatIsGoneGivesTheMessageAndARefreshedClosedList()
        {
            StartSecondPair();
            form.Show();
            Choose(SecondPort);
            StopSecondPair();
            Form box = null;
            // Click blocks while the message box is shown. This timer ticks inside the box's loop
            // and closes any form other than the window, so a non-null box proves a message
            // appeared.
            var closer = new System.Windows.Forms.Timer { Interval = 100, Enabled = true };
            closer.Tick += (s, e) =>
            {
                box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                box?.Close();
            };
            Click("btnOpen");
            closer.Stop();
            Assert.NotNull(box);
            AssertClosed();
            Assert.DoesNotContain(SecondPort, Listed());
        }

        [Fact]
        public void EachSendButtonWritesItsBytesAndLogsThem()
        {
            ShowAndOpenStandIn();
            // The device end is opened after the port, so the bytes each button writes arrive
            // here.
            using (var device = DeviceEnd())
                foreach (var (button, bytes, log) in new[] {
                    ("btnCitizenOpen", new byte[] { 0x07 }, "0x07, "),
                    ("btnStarOpen", new byte[] { 0x1C }, "0x1c, "),
                    ("btnEpsonOpen", new byte[] { 0x1B, 0x70, 0x00, 0x32, 0xFF }, "0x1b, 0x70, 0x00, 0x32, 0xff, "),
                    ("btnProtoOpen", new byte[] { 0x43, 0x43, 0x20, 0x31, 0x0D }, "0x43, 0x43, 0x20, 0x31, 0x0d, "),
                    ("btnDumpFirmware", new byte[] { 0x44, 0x47, 0x20, 0x32, 0x0D }, "0x44, 0x47, 0x20, 0x32, 0x0d, "),
                    ("btnEpsonSatusBack", new byte[] { 0x1D, 0x61, 0xFF }, "0x1d, 0x61, 0xff, ") })
                {
                    Click(button);
                    Assert.Equal(bytes, Read(device, bytes.Length));
                    // Each send appends a blank line, the byte count, then "Daten senden.." with
                    // every byte as a lower-case 0x pair and ", ". For btnCitizenOpen that is
                    // "Anzahl Bytes:  1", then "Daten senden..0x07, ".
                    Assert.EndsWith(NL + NL + "Anzahl Bytes:  " + bytes.Length + NL + "Daten senden.." + log + NL, TextOf("textBoxReceive"));
                }
        }

        [Fact]
        public void EachSendButtonLogsAFailedWrite()
        {
            StartSecondPair();
            form.Show();
            Choose(SecondPort);
            Click("btnOpen");
            // The pair is killed while the port is open, so each later write fails and the window
            // logs the failure.
            StopSecondPair();
            foreach (var button in SendButtons)
            {
                Click(button);
                Assert.EndsWith("Fehler beim Senden.." + NL + NL, TextOf("textBoxReceive"));
            }
        }

        [Fact]
        public void ReceivedBytesShowAsHexDecimalOrAscii()
        {
            ShowAndOpenStandIn();
            using (var device = DeviceEnd())
                foreach (var (format, sent, shown) in new[] {
                    ("radioButtonHEX", new byte[] { 0x12, 0x0A }, "12 0A "),
                    ("radioButtonDEZ", new byte[] { 0x12, 0x0A }, "18 10 "),
                    ("radioButtonASCII", new byte[] { 0x4F, 0x4B }, "OK") })
                {
                    Find<RadioButton>(format).PerformClick();
                    device.Write(sent, 0, sent.Length);
                    device.Flush();
                    // Waits up to 100 × 20 ms = 2 s until all sent bytes are readable at the port
                    // before raising the event.
                    for (int i = 0; i < 100 && Port.BytesToRead < sent.Length; i++)
                        Thread.Sleep(20);
                    Raise(typeof(SerialDataReceivedEventArgs), SerialData.Chars);
                    Assert.EndsWith(shown, TextOf("textBoxReceive"));
                }
            // The three formats append with no separator between them: "12 0A " + "18 10 " + "OK",
            // where 0x12 is 18 and 0x0A is 10.
            Assert.Equal("12 0A 18 10 OK", TextOf("textBoxReceive"));
        }

        [Fact]
        public void StatusLinesShowTheIdleLinesOfTheOpenPort()
        {
            ShowAndOpenStandIn();
            // These are the lines expected while label10 reads RTS 0 DTR 1 after opening.
            AssertLines(cd: true, cts: false, dsr: true);
        }

        [Fact]
        public void PulseInvertsTheLinesForAHundredMilliseconds()
        {
            ShowAndOpenStandIn();
            // The stopwatch starts before the click, so the measured time covers the whole pulse.
            var pulse = Stopwatch.StartNew();
            Click("btnRtsOn");
            Assert.Equal("RTS 1 DTR 0", TextOf("label10"));
            // During the pulse RTS and DTR are swapped, and all three status lines flip with them.
            AssertLines(cd: false, cts: true, dsr: false);
            while (TextOf("label10") != "RTS 0 DTR 1" && pulse.ElapsedMilliseconds < 2000)
                Application.DoEvents();
            Assert.Equal("RTS 0 DTR 1", TextOf("label10"));
            // The pulse is 100 ms; the range allows 5 ms below it and 95 ms above it for timer and
            // scheduling delay.
            Assert.InRange(pulse.ElapsedMilliseconds, 95, 195);
            AssertLines(cd: true, cts: false, dsr: true);
        }

        [Fact]
        public void ClearEmptiesTheDisplay()
        {
            form.Show();
            Find<TextBox>("textBoxReceive").Text = "12 0A ";
            Click("btnClear");
            Assert.Equal("", TextOf("textBoxReceive"));
        }
    }
}
