/*
 * Bridges a serial link and the form. Characters arriving on the port's event thread are queued,
 * and once a newline is present a background worker takes each complete line to the form's parser.
 * Port settings come from the form's combo boxes when the port opens, and short commands are
 * written out as text lines.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;

namespace ElteBex
{
    public class BluetoothSP
    {
        private readonly Form1 form1;
        SerialPort btSerialPort = new SerialPort();
        /// <summary>
        /// Filled by the DataReceived handler and emptied by the worker on another thread, so it
        /// must be a concurrent queue.
        /// </summary>
        ConcurrentQueue<char> portQ = new ConcurrentQueue<char>();
        BackgroundWorker backgroundWorker = new BackgroundWorker();
        public BluetoothSP(Form1 form1)
        {
            this.form1 = form1;
            btSerialPort.DataReceived += new SerialDataReceivedEventHandler(btSerialPort_DataReceived);
            backgroundWorker.DoWork += new DoWorkEventHandler(this.backgroundWorker_DoWork);
            backgroundWorker.RunWorkerCompleted += (sender, e) => startWorker();
        }

        private void btSerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Takes only what is buffered now; a line can arrive split over several events, so its
            // characters wait in the queue until its newline comes.
            int length = btSerialPort.BytesToRead;
            char[] tochar = new char[length];
            btSerialPort.Read(tochar, 0, length);

            for (int i = 0; i < length; ++i)
            {
                portQ.Enqueue(tochar[i]);
            }

            // Only this chunk is checked, since any earlier newline has already started the
            // worker.
            if (tochar.Contains('\n'))
                startWorker();
        }

        private void startWorker()
        {
            // A busy worker can't be started: its loop takes the lines queued meanwhile, and one
            // queued after its last look starts it again when it completes.
            lock (backgroundWorker)
                if (portQ.Contains('\n') && !backgroundWorker.IsBusy)
                    backgroundWorker.RunWorkerAsync();
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Takes out each complete line; the start of an unfinished one stays queued.
            while (portQ.Contains('\n'))
            {
                string line = "";
                // Stops at the newline and drops it: for a queue holding "ab\r\ncd", the line is
                // "ab\r", which is parsed as "ab", and "cd" stays queued.
                for (char c; portQ.TryDequeue(out c) && c != '\n';)
                    line += c;
                // The parser writes to the form's controls, so it runs on the UI thread.
                form1.Invoke(new Action(() => form1.parser.parseLine(line.TrimEnd('\r'))));
            }
        }

        public void init()
        {
            updatePorts();

            // Setting the default settings
            form1.BaudRateCmb.Text = "115200";
            form1.DataBitsCmb.Text = "8";
            form1.ParityCmb.Text = "None";
            form1.StopBitsCmb.Text = "1";
        }

        private void updatePorts()
        {
            String[] ports = SerialPort.GetPortNames();
            Array.Sort(ports);
            foreach (String port in ports)
            {
                form1.PortNameCmb.Items.Add(port);
                // The first name after sorting is preselected; with no ports the list stays empty
                // and the text is left unchanged.
                form1.PortNameCmb.Text = ports[0];
            }
        }

        public void openPort()
        {
            // Acts as a toggle; the button text names the next action.
            if (!btSerialPort.IsOpen)
            {
                try
                {
                    // Getting parameters from the controls
                    btSerialPort.PortName = form1.PortNameCmb.Text;
                    // A bad value in any box throws here, and a failure in Open also lands in the
                    // catch, leaving the button text unchanged.
                    btSerialPort.BaudRate = Convert.ToInt32(form1.BaudRateCmb.Text);
                    btSerialPort.DataBits = Convert.ToInt16(form1.DataBitsCmb.Text);
                    btSerialPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), form1.StopBitsCmb.Text);
                    btSerialPort.Parity = (Parity)Enum.Parse(typeof(Parity), form1.ParityCmb.Text);
                    btSerialPort.Open();
                    form1.OpenSP = "Close SP";
                }
                catch
                {
                    form1.showMessage("Error Opening BT Serial Port");
                }
            }
            else
            {
                form1.OpenSP = "Open SP";
                btSerialPort.Close();
            }
        }

        public void closePort()
        {
            btSerialPort.Close();
        }

        public void sendGo()
        {
            // Each command is a $-prefixed word ending in CRLF; Write throws if the port is not
            // open.
            btSerialPort.Write("$go\r\n");
        }

        public void sendRecoveryTrue()
        {
            btSerialPort.Write("$recoveryTrue\r\n");
        }

        public void sendRecoveryFalse()
        {
            btSerialPort.Write("$recoveryFalse\r\n");
        }

        public void sendExit()
        {
            btSerialPort.Write("$exit\r\n");
        }
    }
}
