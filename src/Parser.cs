/*
 * Turns one tab-separated telemetry line into form updates. parseLine splits the line into the
 * shared splitLine field, then checks field 4 for message markers. It calls the matching private
 * parser, which reads fixed field positions into a CTD or PID struct or passes the MSC text on. It
 * then sets the timestamp and refreshes the form. The private parsers read splitLine, so they work
 * only after parseLine has split the line.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace ElteBex
{
   class Parser
    {
        private readonly Form1 form1;
        private string[] splitLine;

        public Parser(Form1 form1)
        {
            this.form1 = form1;
        }

        public void parseLine(string inLine)
        {
            splitLine = inLine.Split('\t');
            form1.ReceivedLine = inLine;
            
            // Each marker is checked on its own, so one line can trigger more than one parser. A
            // line with fewer than five fields throws here.
            if (splitLine[4].Contains("SBE41 Message")){ parseSBE41msg(); }
            if (splitLine[4].Contains("Vel PID Values")) { parsePIDmsg(); }
            if (splitLine[4].Contains("[MSC]")) { parseMSCmsg(inLine);  }
            updateForm();
        }

        private void parseSBE41msg()
        {
            Form1.CTDStruct ctd = new Form1.CTDStruct();

            if (splitLine.Length > 11)
            {
                // Field 10 is the pressure when it is non-empty. Otherwise pressure falls back to
                // field 11, the raw pressure.
                if (splitLine[10].Length > 0)
                      ctd.pressure = splitLine[10];
                else
                    ctd.pressure = splitLine[11];
            }
            // The detailed fields need at least 18 fields, indices 11 through 17.
            if (splitLine.Length > 17)
            {
                ctd.RawPressure = splitLine[11];
                ctd.LPFPressure = splitLine[12];
                ctd.LPFVelocity = splitLine[13];
                ctd.DiffVelocity = splitLine[14];
                ctd.Diff2Velocity = splitLine[15];
                ctd.LPFPressureSlope = splitLine[16];
                ctd.samplePeriod = splitLine[17];
            }

            form1.updateCTD(ctd);
        }

     
        private void parsePIDmsg()
        {
            var pid = new Form1.PIDStruct();

            // Fields 22 to 29 are read without a length check, so the line needs at least 30
            // fields.
            pid.SetPoint = splitLine[22];
            pid.PlatformVelocity = splitLine[23];
            
            pid.Y1 = splitLine[24];
            pid.Y2 = splitLine[25];
            pid.I = splitLine[26];
            pid.v = splitLine[27];
            pid.u = splitLine[28];
            pid.uCPS = splitLine[29];

            form1.updatePID(pid);
        }

        private void parseMSCmsg(string mscMsg)
        {
            mscMsg += "\r\n";
            form1.mscMessage = mscMsg;
            
        }

        private void updateForm()
        {
            // File replay uses fields 1 and 2 as the date and time. Live input uses the clock
            // instead.
            if (form1.readingFromFile)
                form1.DateAndTime = splitLine[1] + " " + splitLine[2];
            else
                form1.DateAndTime = DateTime.Now.ToString("yyy-MMM-dd HH:mm:ss");
            form1.Update();
        }

    }
}
