/*
 * Holds one notepad text field whose raw form may start with a marker character: '!' marks the
 * field hidden, '?' marks it editable, and any other first character belongs to the text of a
 * read-only field. The constructor strips the marker, records the flags and the text width, then
 * assigns the text through Value. The Value setter fixes the text to that width, rebuilds RawValue
 * with the same marker and raises OnFieldUpdate, so RawValue always keeps the length of the
 * original raw field.
 */
using JALVOLIO.Utils;
using System;
using Tellano;

namespace JALVOLIO.GPS
{
    public class GPS_NotepadField
    {
        /// <summary>
        /// Delegate to handle events of field updates
        /// </summary>
        public delegate void FieldUpdate(GPS_NotepadField field);
        /// <summary>
        /// Event that fires when the field is updated.
        /// </summary>
        public event FieldUpdate OnFieldUpdate;

        private string rawValue;
        private string value;
        private bool hidden;
        private bool readOnly;
        private int fieldPosition;
        private int fieldLength;

        public string RawValue
        {
            get
            {
                return rawValue;
            }
        }
        public string Value
        {
            get
            {
                return value;
            }
            set
            {
                // Width is fixed at fieldLength. With a width of 4, "AB" becomes "AB  " and
                // "ABCDEF" becomes "ABCD".
                string newVal = value;
                //pad or cut new value to the field length
                if(newVal.Length > fieldLength)
                {
                    newVal = newVal.Substring(0, fieldLength);
                }
                else if(newVal.Length < fieldLength)
                {
                    newVal = newVal.PadRight(fieldLength);
                }
                this.value = newVal;
                rawValue = string.Empty;
                // Hidden is tested first. A '!' field keeps readOnly true, so it gets back '!', a
                // '?' field gets back '?', and a read-only field gets no marker.
                if (hidden)
                {
                    rawValue = '!' + newVal;
                }
                else if(!readOnly)
                {
                    rawValue = '?' + newVal;
                }
                else
                {
                    rawValue = newVal;
                }
                // This is null when nothing has subscribed, which is always the case during the
                // constructor's own Value assignment.
                if(OnFieldUpdate != null)
                {
                    OnFieldUpdate(this);
                }
            }
        }

        public bool Hidden
        {
            get
            {
                return hidden;
            }
        }

        public bool ReadOnly
        {
            get
            {
                return readOnly;
            }
        }

        public int FieldPosition
        {
            get
            {
                return fieldPosition;
            }
        }
        public GPS_NotepadField(string rawField, int fieldPosition)
        {
            this.fieldPosition = fieldPosition;
            fieldLength = rawField.Length;
            rawValue = rawField;
            int ignoreChars = 0;
            // Every field is read-only unless its raw form starts with '?'.
            readOnly = true;
            // An empty raw field gets width 0, no flags, and an empty Value and RawValue.
            if (rawField.Length > 0)
            {
                switch (rawField[0])
                {
                    case '!':
                        fieldLength--;
                        ignoreChars = 1;
                        hidden = true;
                        break;
                    case '?':
                        fieldLength--;
                        ignoreChars = 1;
                        readOnly = false;
                        break;
                }
            }
            // For example, "?Pump" gives width 4, readOnly false, Value "Pump" and RawValue
            // "?Pump".
            Value = rawField.Substring(ignoreChars);            
        }
    }
}
