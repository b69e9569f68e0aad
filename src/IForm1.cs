/*
 * Defines what the main form exposes: text properties for the received line, port status,
 * timestamp and MSC messages, serial-setting combo boxes, and callbacks taking PID and CTD
 * records.
 */
using System.Windows.Forms;

namespace ElteBex
{
    public interface IForm1
    {
        string ReceivedLine { set; get; }
        string OpenSP { set; get; }

        string DateAndTime { set; get; }

        string mscMessage { set; get; }

        ComboBox PortNameCmb { get; }
        ComboBox BaudRateCmb { get; }
        ComboBox ParityCmb { get; }
        ComboBox StopBitsCmb { get; }

        ComboBox DataBitsCmb { get; }


        void showMessage(string msg);
        void updatePID(Form1.PIDStruct data);
        void updateCTD(Form1.CTDStruct data);

    }
}
