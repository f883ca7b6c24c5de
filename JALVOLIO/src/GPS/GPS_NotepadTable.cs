using System;
using System.Collections.Generic;
using JALVOLIO.GPS.Types;
using System.Text;

namespace JALVOLIO.GPS
{
    /// <summary>
    /// Implements a standard Gps_Notepad Table whis is shared accross modulo and cello devices
    /// </summary>
    public class GPS_NotepadTable : GPS_Table
    {
        private string description = "";
        List<int> linePositions = new List<int>();
        List<string> rawLines = new List<string>();
        private List<GPS_NotepadField> headerLine = new List<GPS_NotepadField>();

        /// <summary>
        /// List of all the channel lines that are readable from the Notepad Table
        /// </summary>
        private List<ChannelLine> channelLines = new List<ChannelLine>();

        /// <summary>
        /// Create a new Notepad Table using a collection of records already loaded from a stream
        /// </summary>
        /// <param name="trend">the TREND file this table object belongs to</param>
        /// <param name="table">table record parsed from TREND</param>
        public GPS_NotepadTable(TableHeader header, byte[] tableBytes, long filePos)
            : base(header, tableBytes, filePos)
        {
            int tableLinePos = 0;
            // Each line is a length byte followed by length-1 text bytes; a zero length byte ends
            // the list, and a body without one runs past the end and throws.
            int length = this.TableBody[tableLinePos]; //first value is non zero for the current version

            //get all lines from the text
            while (length > 0)
            {
                linePositions.Add(tableLinePos);
                // Lines with a length of 2 or less are kept as empty strings so line numbers stay
                // aligned with linePositions.
                if (1 < length - 1)
                {
                    string line = System.Text.Encoding.ASCII.GetString(this.TableBody, tableLinePos + 1, length - 1);
                    rawLines.Add(line);
                }
                else
                {
                    rawLines.Add("");
                }
                
                // Skips the length byte and the line to the next length byte.
                tableLinePos += length + 1;
                length = this.TableBody[tableLinePos];
            }

            //first line is file description
            if (rawLines.Count > 0)
            {
                this.description = rawLines[0];
            }

            //all other lines follow the format
            for (int i = 1; i < rawLines.Count; i++)
            {
                List<GPS_NotepadField> fields = new List<GPS_NotepadField>();
                string[] rawFields = rawLines[i].Split(new Char[] { '\0' }); //fields are separated by a null character
                // Field positions are absolute offsets into TableBody so edits can be written back
                // in place.
                int fieldPos = linePositions[i] + 1; //first byte in body is length WARNING RAWLINES INDEX 0 does not have an extra byte
                int relativeFieldPos = 0;     //relative field position withing the line
                //iterate the raw fields
                for (int fieldCount = 0; fieldCount < rawFields.Length; fieldCount++)
                {
                    // Each field's position is one past the previous field plus its null
                    // separator.
                    fields.Add(new GPS_NotepadField(rawFields[fieldCount], fieldPos + relativeFieldPos));
                    // Add 1 byte for the delimiter between fields
                    relativeFieldPos += rawFields[fieldCount].Length + 1;

                    fields[fieldCount].OnFieldUpdate += new GPS_NotepadField.FieldUpdate(GPS_NotepadTable_OnFieldUpdate);
                }

                if (i == 1)
                {
                    //first line is a special line that describes each of the fields
                    //so we'll capture this separately
                    headerLine = fields;
                }
                else if ((i-1) % 2 == 0)
                {
                    //all other fields are returned in 2 rows per channel in groups, and we only want the first
                    ChannelLine channel = new ChannelLine(fields, i);
                    channelLines.Add(channel);
                }
            }
        }

        /// <summary>
        /// Determine that the noteapd table has been edited if any of the fields update
        /// </summary>
        /// <param name="field"></param>
        private void GPS_NotepadTable_OnFieldUpdate(GPS_NotepadField field)
        {
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(field.RawValue);
            // The new raw value overwrites the bytes in place from the field's position, so a
            // longer value spills into the following bytes.
            System.Array.Copy(bytes, 0, this.TableBody, field.FieldPosition, bytes.Length);
            // Bit 2 of TableEdited marks the table as changed.
            this.Header.TableEdited |= 2;
        }

        /// <summary>
        /// The header describing each notepad fields uses.  Not all channels use the same notepad
        /// fields, so use the header to find the one you want
        /// </summary>
        public List<GPS_NotepadField> HeaderLine
        {
            get { return headerLine; }
        }

        /// <summary>
        /// A channel line returns a list of notepad fields and there position
        /// in the notepad.  If field is a number it can also return the decimal position
        /// </summary>
        public List<ChannelLine> ChannelLines
        {
            get { return channelLines; }
        }


        /// <summary>
        /// First notepad field is a file description.  Use this to return.
        /// </summary>
        public string Description
        {
            get { return description; }
        }


        /// <summary>
        /// Use this find the header field from notepad.  Not all channels use the same notepad
        /// fields, so it can be hard to find certain values using the index by itself.  This will
        /// search all notepad headers for any of the supplies labels 
        /// </summary>
        /// <param name="labels"></param>
        /// <returns></returns>
        public int FindHeaderField(params string[] labels)
        {
            for (int fieldIndex = 0; fieldIndex < headerLine.Count; fieldIndex++)
            {
                string currentValue = headerLine[fieldIndex].Value;
                foreach (string label in labels)
                {
                    if (currentValue.IndexOf(label, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        // Returns a 1-based field number, presumably because channel lines have an
                        // extra leading field; the header is searched in order and the first field
                        // containing any label wins.
                        return fieldIndex + 1;
                    }
                }
            }

            // An unmatched label throws instead of returning an index.
            throw new KeyNotFoundException("Missing field in notepad header with name(s): " + String.Join(", ", labels));
        }
    }
}
