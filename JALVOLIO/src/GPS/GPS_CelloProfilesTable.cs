/*
 * Parses the profiles table into a list of entries, each a five-byte header followed by its data:
 * a two-byte big-endian location, a two-byte big-endian data length and one alarm-profile byte.
 * Lookups find an entry by location and return where its data starts or how long it is; AddProfile
 * appends a new entry and RemoveProfile cuts one out, keeping list positions in step with the
 * body.
 */
using System.Collections;
using System.Collections.Generic;
using JALVOLIO.GPS.Types;

namespace JALVOLIO.GPS
{
    public class GPS_CelloProfilesTable : GPS_Table, IEnumerable<CelloProfile>
    {
        const int profHeadSize = 5;

        List<CelloProfile> locationList = new List<CelloProfile>();

        internal GPS_CelloProfilesTable(TableHeader header, byte[] tableBytes, long filePos) :
            base(header, tableBytes, filePos)
        {
            // A body of five bytes or fewer is treated as holding no entries.
            if (TableBody.Length > profHeadSize)
            {
                int curPos = 0;

                // Each pass needs all five header bytes; a location of 0 ends the list early.
                while ((curPos + 4) < TableBody.Length)
                {
                    ushort locationId = (ushort)((TableBody[curPos] << 8) + TableBody[curPos + 1]);
                    if (locationId == 0)
                        break;
                    ushort profilePointer = (ushort)((TableBody[curPos + 2] << 8) + TableBody[curPos + 3]);
                    byte alarmProfile = TableBody[curPos + 4];

                    CelloProfile loc = new CelloProfile(locationId, profilePointer, curPos, alarmProfile);
                    locationList.Add(loc);

                    // The second header word is the data length, so the next entry starts past it:
                    // an entry at 0 with length 96 puts the next one at 101.
                    curPos += profHeadSize + profilePointer;
                }
            }
        }

        private int GetLocationListIndex(uint address)
        {
            // The low two bytes are also matched swapped, so looking up 0x1234 also finds an entry
            // stored as 0x3412.
            uint otherEndian = System.Convert.ToUInt32(((address & 0xFF) << 8) + ((address & 0xFF00) >> 8));

            int index = 0;
            int count = 0;
            for (int i = 0; i < locationList.Count; i++)
            {
                if (locationList[i].Address == address || locationList[i].Address == otherEndian)
                {
                    index = i;
                    count++;
                }
            }

            // No match, or more than one, gives -1, and both public lookups pass that on.
            if (count != 1)
                return -1;

            return index;
        }

        public int GetProfilePosition(uint address)
        {
            int index = GetLocationListIndex(address);

            if (index == -1)
                return -1;

            // Skips the five-byte header, so the result is the offset of the profile data itself.
            return locationList[index].Position + profHeadSize;
        }

        public int GetProfileLength(uint address)
        {
            int index = GetLocationListIndex(address);

            if (index == -1)
                return -1;

            return locationList[index].ByteCount;
        }

        internal void AddProfile(GPS_Channel channel)
        {
            int bytePointer = TableBody.Length;

            // One day's readings times bytes per reading: a 15-minute rate gives 96 readings, and
            // 2 bytes each gives 192. The division truncates, so a rate that does not divide a day
            // evenly drops the remainder.
            int byteCount = (int)(new System.TimeSpan(1, 0, 0, 0).Ticks / channel.LoggingRate.Ticks) * channel.BytesPerReading;
            Extend(profHeadSize + byteCount);

            ushort a = channel.ProfilePointer;

            Header.TableEdited |= 0x02;

            CelloProfile prof = new CelloProfile(a, byteCount, bytePointer, 2);
            locationList.Add(prof);

            // The header is written starting at the old body length, in the room Extend has made,
            // and the alarm profile is attached at the offset just past it.
            TableBody[bytePointer++] = (byte)((a & 0xFF00) >> 8);
            TableBody[bytePointer++] = (byte)(a & 0x00FF);
            TableBody[bytePointer++] = (byte)((byteCount & 0xFF00) >> 8);
            TableBody[bytePointer++] = (byte)(byteCount & 0x00FF);
            TableBody[bytePointer++] = 2;

            channel.AlarmProfile.AddTable(this, bytePointer);
        }

        internal void RemoveProfile(ushort location)
        {
            CelloProfile prof = null;
            foreach (CelloProfile p in locationList)
            {
                // Unlike the lookups, removal matches the stored location exactly, and only the
                // first matching entry is removed.
                if (p.Address == location)
                {
                    prof = p;
                    break;
                }
            }

            if (prof != null)
            {
                // Full length of profile (including the 5 byte header)
                int profLength = prof.ByteCount + profHeadSize;

                // Create new table body without profile
                byte[] newTableBody = new byte[TableBody.Length - profLength];
                System.Array.Copy(TableBody, 0, newTableBody, 0, prof.Position);
                int length2 = TableBody.Length - prof.Position - profLength;
                // The bytes after the removed profile are shifted down, and so are the positions of
                // the list entries that stand in them.
                System.Array.Copy(TableBody, prof.Position + profLength, newTableBody, prof.Position, length2);

                // Remove profile from list
                locationList.Remove(prof);
                foreach (CelloProfile p in locationList)
                    if (p.Position > prof.Position)
                        p.Position -= profLength;

                // Update table body
                UpdateTableBody(newTableBody);

                Header.TableEdited |= 0x02;
            }
        }

        public IEnumerator<CelloProfile> GetEnumerator()
        {
            return locationList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return locationList.GetEnumerator();
        }
    }
}
