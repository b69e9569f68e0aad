/*
 * Tests Form1 together with its parser and serial object under xUnit. They cover the startup port
 * defaults, how tagged tab-separated lines reach the form, a live line split across two reads, and
 * playback of a log file. A final test drives the command buttons against a stub serial device
 * started by a shell script. Lines are built with the line helper, so each expected value can be
 * named by its field index.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ElteBex.Tests
{
    public class Form1Tests
    {
        // A status line of the given length whose field i reads "f" + i, with the tag in field 4.
        static string line(int length, string tag)
        {
            // For example, line(5, "x") gives "f0\tf1\tf2\tf3\tx", with no trailing tab.
            return string.Join("\t", Enumerable.Range(0, length).Select(i => i == 4 ? tag : "f" + i));
        }

        [Fact]
        public void StartFillsPortsAndDefaults()
        {
            var form = new Form1();
            var ports = SerialPort.GetPortNames();
            // Sorting matches the order the form is expected to list ports in; with no ports at
            // all, the port text is expected to be empty.
            Array.Sort(ports);
            Assert.Equal(ports, form.PortNameCmb.Items.Cast<string>());
            Assert.Equal(ports.FirstOrDefault() ?? "", form.PortNameCmb.Text);
            Assert.Equal(new[] { "115200", "8", "None", "1" },
                new[] { form.BaudRateCmb.Text, form.DataBitsCmb.Text, form.ParityCmb.Text, form.StopBitsCmb.Text });
        }

        [Fact]
        public void StatusLinesShowOnTheForm()
        {
            var form = new Form1();
            // Eighteen fields are enough to reach indices 10 to 17, which hold the CTD values.
            string sbe41 = line(18, "SBE41 Message");
            form.parser.parseLine(sbe41);
            Assert.Equal(sbe41, form.ReceivedLine);
            Assert.NotEqual("", form.DateAndTime);
            // Thirty fields reach indices 22 to 29, which hold the PID values.
            form.parser.parseLine(line(30, "Vel PID Values"));
            form.parser.parseLine(line(5, "[MSC] one"));
            form.parser.parseLine(line(5, "[MSC] two"));
            // The struct fields stand in the order of the line's fields 10-17 and 22-29.
            for (int i = 0; i < 8; i++)
            {
                Assert.Equal("f" + (10 + i), form.valueTxt[typeof(Form1.CTDStruct).GetFields()[i].Name].Text);
                Assert.Equal("f" + (22 + i), form.valueTxt[typeof(Form1.PIDStruct).GetFields()[i].Name].Text);
            }
            // Each message line is expected to be appended with CRLF, in arrival order.
            Assert.Equal(line(5, "[MSC] one") + "\r\n" + line(5, "[MSC] two") + "\r\n", form.mscMessage);
        }

        [Fact]
        public void ShortSBE41LineShowsPressureAloneFromField11WhenField10IsEmpty()
        {
            var form = new Form1();
            // The Replace empties field 10 of the 12-field line, giving "...\tf9\t\tf11".
            form.parser.parseLine(line(12, "SBE41 Message").Replace("\tf10\t", "\t\t"));
            Assert.Equal("f11", form.valueTxt["pressure"].Text);
            Assert.Equal("", form.valueTxt["RawPressure"].Text);
        }

        [Fact]
        public void LiveLinesReachTheFormWhole()
        {
            var form = new Form1();
            _ = form.Handle;
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // The private queue and worker method are found by name through reflection, so
            // renaming either one breaks this test.
            var queue = (ConcurrentQueue<char>)typeof(BluetoothSP).GetField("portQ", flags).GetValue(form.bluetoothSP);
            var doWork = typeof(BluetoothSP).GetMethod("backgroundWorker_DoWork", flags);
            string first = line(5, "first"), second = line(5, "second");
            // The first batch is the whole first line with its CRLF plus "f0\tf1\t", the first 6
            // characters of the second line. Only the first line is expected to show until the
            // rest of the second line arrives.
            foreach (char c in first + "\r\n" + second.Substring(0, 6))
                queue.Enqueue(c);
            // The two nulls stand for the sender and the DoWorkEventArgs.
            doWork.Invoke(form.bluetoothSP, new object[2]);
            Assert.Equal(first, form.ReceivedLine);
            foreach (char c in second.Substring(6) + "\r\n")
                queue.Enqueue(c);
            doWork.Invoke(form.bluetoothSP, new object[2]);
            Assert.Equal(second, form.ReceivedLine);
        }

        [Fact]
        public void PlaybackShowsTheLogWithItsOwnTimes()
        {
            var form = new Form1();
            string path = Path.GetTempFileName();
            // Fields 1 and 2 become a date and a time, which the form should then show joined by a
            // space.
            string msc = line(5, "[MSC] hello").Replace("f1\tf2", "2026-01-02\t10:00:03");
            File.WriteAllLines(path, new[] { line(18, "SBE41 Message"), line(30, "Vel PID Values"), msc });
            form.playFile(path);
            Assert.Equal("f10", form.valueTxt["pressure"].Text);
            Assert.Equal("f29", form.valueTxt["uCPS"].Text);
            Assert.Equal(msc + "\r\n", form.mscMessage);
            Assert.Equal("2026-01-02 10:00:03", form.DateAndTime);
            Assert.False(form.readingFromFile);
        }

        [Fact]
        public void PortButtonsSendTheCommandsToTheDevice()
        {
            // The stub script path is relative to the test output folder, four folders up.
            var device = Process.Start(new ProcessStartInfo("sh", AppDomain.CurrentDomain.BaseDirectory + "/../../../../stubs/serial-device.sh")
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            try
            {
                // The loop waits up to 50 × 100 ms = 5 s for the stub's device file to appear.
                for (int i = 0; i < 50 && !File.Exists("/dev/ttyUSB9"); i++)
                    Thread.Sleep(100);
                var form = new Form1();
                form.Show();
                form.PortNameCmb.Text = "/dev/ttyUSB9";
                // Buttons are found by caption inside the form's first control, which is the flow
                // panel.
                var buttons = form.Controls[0].Controls.OfType<Button>();
                Action<string> click = caption => buttons.First(b => b.Text == caption).PerformClick();
                click("Open SP");
                Assert.Equal("Close SP", form.OpenSP);
                foreach (string command in new[] { "Go", "Recovery True", "Recovery False", "Exit" })
                    click(command);
                // Each command is expected as "$" plus its name plus CRLF, in click order, read
                // from the stub's output within 5 seconds.
                string expected = "$go\r\n$recoveryTrue\r\n$recoveryFalse\r\n$exit\r\n";
                var received = new char[expected.Length];
                Assert.True(device.StandardOutput.ReadBlockAsync(received, 0, received.Length).Wait(5000));
                Assert.Equal(expected, new string(received));
                click("Close SP");
                Assert.Equal("Open SP", form.OpenSP);
            }
            finally
            {
                // This cleanup runs even when an assertion fails.
                device.StandardInput.Close();
                device.WaitForExit(5000);
            }
        }
    }
}
