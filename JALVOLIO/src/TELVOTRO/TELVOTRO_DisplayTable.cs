/*
 * Decodes the display sequence in the table body into readable item names. Byte 0 is the mode.
 * From byte 1 the constructor walks a list of codes until it meets a zero byte or the end of the
 * body, turning each code into a standard label, an eight-character user label or a command
 * description.
 */
using System.Collections.Generic;
using System.Text;

namespace JALVOLIO.TELVOTRO
{
    public class TELVOTRO_DisplayTable : TELVOTRO_TableBase
    {
        public List<string> DisplayItems
        {
            get;
            private set;
        }

        private string[] StandardDisplayCodes = new string[] { "  DATE  ", "  TIME  ", " INLET  ", " OUTLET ", "TEMPR 1 ", "TEMPR 2 ", "COUNT 1 ", "COUNT 2 ",
                                                               "INT BAT ", "EXT BAT ", "MINIMUM ", "MAXIMUM ", "SIEMENS ", " RESET  ", " NORMAL ", "  LOW   " };

        private string[] CommandNames = new string[] { "Invalid", "Current Reading", "Max Date", "Max Time", "Max Value", "Min Date", "Min Time", "Min Value",
                                                       "Internal Supply Status", "External Supply Status", "Current Date", "Current Time" };

        public TELVOTRO_DisplayTable(TableHeader header, byte[] tableBytes, long filePos)
            : base(header, tableBytes, filePos)
        {
            int i = 1;
            byte b = this.TableBody[i];

            this.DisplayItems = new List<string>();
            // Codes 0xE0–0xEF index the standard labels, 0xF0 is followed by eight ASCII bytes of
            // user text, and anything below 0xE0 is a command; codes 0xF1–0xFF match no branch and
            // add nothing.
            while (b != 0)
            {
                if (b >= 0xe0 && b <= 0xef)
                {
                    // Standard
                    this.DisplayItems.Add(StandardDisplayCodes[b - 0xe0]);
                }
                if (b == 0xf0)
                {
                    // User
                    this.DisplayItems.Add(Encoding.ASCII.GetString(this.TableBody, i + 1, 8));
                    // Skips the eight text bytes so that the loop resumes at the next code.
                    i += 8;
                }
                if (b < 0xe0)
                {
                    // Command
                    int table = b >> 4;
                    int cmd = b & 0x0f;
                    if (cmd > 11)
                    {
                        cmd = 0;
                    }

                    this.DisplayItems.Add(CommandNames[cmd] + " On Table " + table);
                }

                i++;
                if (i == this.TableBody.Length)
                {
                    b = 0;
                }
                else
                {
                    b = this.TableBody[i];
                }
            }
        }

        public byte Mode
        {
            get { return this.TableBody[0]; }
        }
    }
}
