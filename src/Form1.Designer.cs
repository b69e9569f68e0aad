using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ElteBex
{
    partial class Form1
    {
        private FlowLayoutPanel panel;
        private ComboBox portNameCmb, baudRateCmb, dataBitsCmb, parityCmb, stopBitsCmb;
        private Button openSPBtn;
        private TextBox receivedLineTxt, dateAndTimeTxt, mscMessageTxt;
        // One box for each CTD and PID value, under the name of the struct field it shows.
        internal readonly Dictionary<string, TextBox> valueTxt = new Dictionary<string, TextBox>();

        private void InitializeComponent()
        {
            panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            portNameCmb = add("Port", new ComboBox());
            baudRateCmb = add("Baud rate", new ComboBox());
            dataBitsCmb = add("Data bits", new ComboBox());
            parityCmb = add("Parity", new ComboBox());
            stopBitsCmb = add("Stop bits", new ComboBox());
            breakLine();
            openSPBtn = addButton("Open SP", (s, e) => bluetoothSP.openPort());
            addButton("Go", (s, e) => bluetoothSP.sendGo());
            addButton("Recovery True", (s, e) => bluetoothSP.sendRecoveryTrue());
            addButton("Recovery False", (s, e) => bluetoothSP.sendRecoveryFalse());
            addButton("Exit", (s, e) => bluetoothSP.sendExit());
            addButton("Play log file", playFileBtn_Click);
            breakLine();
            receivedLineTxt = add("Received line", new TextBox { Width = 440 });
            dateAndTimeTxt = add("Date and time", new TextBox { Width = 130 });
            foreach (var field in typeof(CTDStruct).GetFields().Concat(typeof(PIDStruct).GetFields()))
            {
                if (valueTxt.Count % 4 == 0)
                    breakLine();
                valueTxt[field.Name] = add(field.Name, new TextBox());
            }
            breakLine();
            mscMessageTxt = add("Messages", new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Size = new Size(640, 160) });
            Controls.Add(panel);
            ClientSize = new Size(940, 400);
            Text = "ElteBex";
            FormClosing += (s, e) => bluetoothSP.closePort();
        }

        private T add<T>(string label, T control) where T : Control
        {
            panel.Controls.Add(new Label { Text = label, AutoSize = true, Margin = new Padding(3, 6, 0, 0) });
            panel.Controls.Add(control);
            return control;
        }

        private Button addButton(string text, System.EventHandler click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            panel.Controls.Add(button);
            return button;
        }

        private void breakLine()
        {
            panel.SetFlowBreak(panel.Controls[panel.Controls.Count - 1], true);
        }
    }
}
