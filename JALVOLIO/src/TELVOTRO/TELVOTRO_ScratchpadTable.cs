/*
 * Exposes the whole table body as one ASCII text block. Reading returns every byte as characters,
 * and writing replaces the body and logs all of it as changed.
 */
using System;
using System.Text;
using Tellano.Utils;
using Tellano;

namespace JALVOLIO.TELVOTRO
{
    public class TELVOTRO_ScratchpadTable : TELVOTRO_TableBase
    {
        public TELVOTRO_ScratchpadTable(TableHeader header, byte[] tableBytes, long filePos)
            : base(header, tableBytes, filePos) { }

        public string Text
        {
            get
            {
                return TableBody.ReadCharArray(0, TableBody.Length);
            }
            set
            {
                // Zero-fills first so that shorter text leaves nothing old behind; for example,
                // "ABC" in a 64-byte body sets bytes 0–2 and zeroes bytes 3–63.
                Array.Clear(TableBody, 0, TableBody.Length);
                int length = value.Length > TableBody.Length ? TableBody.Length : value.Length;
                Array.Copy(Encoding.ASCII.GetBytes(value), TableBody, length);
                this.LastWrite.StorMemoryChanged(0, TableBody, 255, (RemoteUpdateType)4);
                Header.TableEdited |= TELVOTRO_TableEditState.UnsentEdits;
            }
        }
    }
}
