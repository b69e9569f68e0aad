/*
 * Connects the window to the serial link and the line parser: the constructor builds a BluetoothSP
 * and a Parser, each given this form, and then calls init on the serial object. Those objects read
 * port settings and write results through the form's properties. updateCTD and updatePID copy each
 * string field of a struct into the text box named after that field. playFile passes each line of
 * a log to the parser while readingFromFile is set.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ElteBex
{
    public partial class Form1 : Form, IForm1
    {
        public struct CTDStruct
        {
            public string pressure, RawPressure, LPFPressure, LPFVelocity, DiffVelocity, Diff2Velocity, LPFPressureSlope, samplePeriod;
        }

        public struct PIDStruct
        {
            public string SetPoint, PlatformVelocity, Y1, Y2, I, v, u, uCPS;
        }

        // True while a recorded log is played back: the parser then takes the time from the line.
        public bool readingFromFile;
        internal readonly BluetoothSP bluetoothSP;
        internal readonly Parser parser;

        public Form1()
        {
            // InitializeComponent runs first so that the combo boxes and text boxes exist before
            // the serial object and parser are built and init is called.
            InitializeComponent();
            bluetoothSP = new BluetoothSP(this);
            parser = new Parser(this);
            bluetoothSP.init();
        }

        public string ReceivedLine { get => receivedLineTxt.Text; set => receivedLineTxt.Text = value; }
        public string OpenSP { get => openSPBtn.Text; set => openSPBtn.Text = value; }
        public string DateAndTime { get => dateAndTimeTxt.Text; set => dateAndTimeTxt.Text = value; }
        // Setting a message appends it to the log.
        public string mscMessage { get => mscMessageTxt.Text; set => mscMessageTxt.AppendText(value); }

        public ComboBox PortNameCmb => portNameCmb;
        public ComboBox BaudRateCmb => baudRateCmb;
        public ComboBox ParityCmb => parityCmb;
        public ComboBox StopBitsCmb => stopBitsCmb;
        public ComboBox DataBitsCmb => dataBitsCmb;

        public void showMessage(string msg)
        {
            MessageBox.Show(msg);
        }

        public void updatePID(PIDStruct data)
        {
            showValues(data);
        }

        public void updateCTD(CTDStruct data)
        {
            showValues(data);
        }

        /// <summary>
        /// Fields are matched to boxes by name, which works because valueTxt was filled from these
        /// same two struct types; a field with no box would throw KeyNotFoundException. Each field
        /// is cast to string, so every struct field must be a string.
        /// </summary>
        private void showValues(object data)
        {
            foreach (var field in data.GetType().GetFields())
                valueTxt[field.Name].Text = (string)field.GetValue(data);
        }

        private void playFileBtn_Click(object sender, EventArgs e)
        {
            // The using block disposes the dialog, and a cancelled dialog plays nothing.
            using (var dialog = new OpenFileDialog())
                if (dialog.ShowDialog() == DialogResult.OK)
                    playFile(dialog.FileName);
        }

        internal void playFile(string path)
        {
            readingFromFile = true;
            try
            {
                // File.ReadLines reads lazily, so lines reach the parser one at a time as the file
                // is read.
                foreach (string line in File.ReadLines(path))
                    parser.parseLine(line);
            }
            finally
            {
                // The finally block clears the flag even when reading or parsing throws, so later
                // live lines are not treated as playback.
                readingFromFile = false;
            }
        }
    }
}
