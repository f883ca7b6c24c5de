/*
 * Base for Cello6 tables that decode their body into fields and can write edits back. A derived
 * class fills its fields in TableBodyC6's setter and rebuilds the bytes in its getter; Commit
 * compares those rebuilt bytes with the stored body and stores them only when they differ.
 */
using System;
using JALVOLIO.Cello6.Types;

namespace JALVOLIO.Cello6
{
    public abstract class C6_Table : TableBase
    {
        #region Protected Methods

        internal C6_Table(TableHeader header, byte[] tableBytes, long filePos) :
            base(header, tableBytes, filePos)
        {
        }

        #endregion

        #region Public Methods

        public bool Commit()
        {
            bool edited = false;

            byte[] newTableBody = TableBodyC6;

            if (newTableBody.Length != TableBody.Length)
            {
                edited = true;
            }
            else
            {
                for (int i = 0; i < newTableBody.Length; ++i)
                {
                    if (newTableBody[i] != TableBody[i])
                    {
                        edited = true;
                        break;
                    }
                }
            }

            // When every byte matches and the lengths agree, the header and body are left
            // untouched and false is returned; otherwise bit 0x02 of TableEdited is set.
            if (edited)
            {
                Header.TableEdited |= 0x02;

                // A length change grows or shrinks the header by the difference as the body is
                // replaced.
                UpdateTableBody(newTableBody);
            }

            return edited;
        }

        #endregion

        protected abstract byte[] TableBodyC6
        {
            get;
            set;
        }
    }
}
