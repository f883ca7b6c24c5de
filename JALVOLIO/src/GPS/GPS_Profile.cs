using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

namespace JALVOLIO.GPS
{
    /// <summary>
    /// Implements a Profile that can concatenatete one or more physical GPS ProfileTables
    /// when the profile spans more than one physical table.  Using this class allows for 
    /// each point list to access all points whilst transparently handling the physical
    /// representation behind the scenes.
    /// </summary>
    public class GPS_Profile : IEnumerable<int>
    {
        int length;
        int bytesPerRead;
        char profType;
        ushort location;
        bool profileChanged;

        public char Type { get { return profType; } }
        public int Length { get { return length; } }
        public ushort Location {get { return location;} }

        /// <summary>
        /// Used to edit the existing values
        /// </summary>
        List<int> positionList = new List<int>();
        /// <summary>
        /// Used for return methods
        /// </summary>
        public List<TableBase> tableList = new List<TableBase>();

        /// <summary>
        /// Profile constructor, can add one or more physical tables with AddTable.
        /// </summary>
        /// <param name="bytesPerRead">Number of bytes used for each reading.  Controls the return value from this[]</param>
        /// <param name="length">Number of readings required</param>
        /// <param name="profType">Sting character type for profile</param>
        /// <param name="location">Controller address for START of profile, this will ignore physical table addresses.
        /// Must be set to the profile start address</param>
        internal GPS_Profile(int bytesPerRead, int length, char profType, ushort location)
        {
            this.bytesPerRead = bytesPerRead;
            this.length = length;
            this.profType = profType;
            this.location = location;
        }


        /// <summary>
        /// Adds a new physical table to cover this profile over multiple tables
        /// specify the physical start position of this profile within this physical table.  The Profile
        /// assumes profile goes to the end of the table.
        /// </summary>
        /// <param name="table">table with contiguous additional readings</param>
        /// <param name="startPosition">physical starting position of this profile in this table</param>
        internal void AddTable(TableBase table, int startPosition)
        {
            tableList.Add(table);
            positionList.Add(startPosition);
        }


        /// <summary>
        /// Allow users of this class to perform some first edit operation, an event handler will
        /// be called ONCE for the first change operation.
        /// </summary>
        public event OnFirstChange OnFirstEdit;
        public delegate void OnFirstChange();

        /// <summary>
        /// Allow read and write operations on this profile table
        /// </summary>
        /// <param name="index">Position to read or write</param>
        /// <returns>Value of profile at specified index converted to a signed value based on profile byte size</returns>
        public int this[int index]
        {
            get
            {
                if (tableList.Count > 0)
                {
                    if (index >= length || index < 0)
                        throw new Exception("Index outside of array limits");

                    // Reads only the first table; writes go to every table so all copies stay
                    // equal.
                    int physicalPointPos = positionList[0] + index * bytesPerRead;

                    if (bytesPerRead == 2)
                        return (Int16)(tableList[0].TableBody[physicalPointPos] << 8) + tableList[0].TableBody[physicalPointPos + 1];
                    else
                        return (sbyte)tableList[0].TableBody[physicalPointPos];
                }
                else
                {
                    // A profile with no tables reads as all zeros.
                    return 0;
                }
            }
            set
            {
                //if present, trigger one time event handler
                if (OnFirstEdit != null && !profileChanged)
                {
                    // Fires before the write so the handler can add a table that this same write
                    // then fills.
                    OnFirstEdit();
                    profileChanged = true;
                }

                for (int i = 0; i < tableList.Count; i++)
                {
                    // An out-of-range write throws only when a table is attached; with no tables
                    // it is ignored.
                    if (index >= length || index < 0)
                        throw new Exception("Index outside of array limits");
                    int physicalPointPos = positionList[i] + index * bytesPerRead;

                   //read/write based on 1 or 2 byte profile
                    if (bytesPerRead == 2)
                    {
                        // Written big-endian, matching the read above.
                        tableList[i].TableBody[physicalPointPos] = (byte)((value & 0xFF00) >> 8);
                        tableList[i].TableBody[physicalPointPos + 1] = (byte)(value & 0xFF);
                    }
                    else
                        tableList[i].TableBody[physicalPointPos] = (byte)(value & 0xFF);

                    tableList[i].Header.TableEdited |= 2;
                }
            }
        }

        /// <summary>
        /// Return a copy containing all the bytes for this profile
        /// </summary>
        public byte[] Bytes
        {
            get
            {
                // Copies length times bytesPerRead bytes from the first table only.
                if (tableList.Count == 0) return new byte[] { };
                byte[] profileBytes = new byte[length * bytesPerRead];
                Array.Copy(tableList[0].TableBody, positionList[0], profileBytes, 0, profileBytes.Length);
                return profileBytes;
            }
        }

        /// <summary>
        /// Debug display of this profile
        /// </summary>
        /// <returns>Separated list of point values</returns>
        public override string ToString()
        {
            return ToString("D", ",");
        }

        /// <summary>
        /// Debug display of this profile with custom formatting
        /// </summary>
        /// <param name="format">Custom format string</param>
        /// <param name="delimiter">Delimiter string</param>
        /// <returns></returns>
        public string ToString(string format, string delimiter)
        {
            string separate = string.Empty;
            var sb = new StringBuilder();
            for (int i = 0; i < this.length; i++)
            {
                sb.Append(separate);
                sb.Append(this[i].ToString(format));
                separate = delimiter;
            }
            return sb.ToString();
        }


        public IEnumerator<int> GetEnumerator()
        {
            for (int i=0;i<this.length;i++)
            {
                yield return this[i];
            }
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
