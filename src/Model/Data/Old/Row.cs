/*
 * Adapts a row from the older database model to the Data.Row interface by building its cells
 * lazily. ItemAt triggers FetchMore, which rebuilds the whole cell list from the original row's
 * values and turns each value into a byte array according to its type. SubItemsCount, read from
 * the original values, is the target that CanFetchMore compares against. Setting the check state
 * raises the row-check event, while icon, properties and comparison throw.
 */
using System;
using System.Collections.Generic;
using GALRALIX.DatabaseModel.Database;
using static GALRALIX.DatabaseModel.Common;
using System.Text;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace Model.Data.Old
{
    public class Row : Data.Row
    {
        protected GALRALIX.DatabaseModel.Database.Row originalRow_;
        protected RowsEnumerator enumerator_;

        /// <summary>
        /// No data is passed to the base; the cells come later from FetchMore.
        /// </summary>
        protected Row(GALRALIX.DatabaseModel.Database.Row originalRow, CheckState state) : base(null)
        {
            originalRow_ = originalRow;
            checkState_ = state;
        }

        public static Row FromData(GALRALIX.DatabaseModel.Database.Row originalRow, CheckState state)
        {
            return new Row(originalRow, state);
        }

        public override int SubItemsCount
        {
            get
            {
                // Counts the values of the original row, not the cells built so far, so it stays
                // the same before and after a fetch.
                return originalRow_.Values.Count;
            }
        }

        public override IconType Icon
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public override Data.Properties Properties
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override CheckState CheckState
        {
            get
            {
                return checkState_;
            }
            set
            {
                checkState_ = value;
                // Fires on every set, even when the new state equals the old one.
                OnRowCheckChanged(this);
            }
        }

        public override void AddCell(Data.Cell cell)
        {
            // Appends without checks; while the list is still shorter than SubItemsCount, the next
            // FetchMore clears it, so cells added before then are lost.
            cells_.Add(cell);
        }

        public override Data.Cell ItemAt(int index)
        {
            // A valid index loads the cells first, so the lookup below finds them; an out-of-range
            // index skips loading and goes straight to the list lookup.
            if (index >= 0 && index < SubItemsCount)
            {
                AbstractItemModel model;
                FetchMore(out model);
            }
            return cells_[index];
        }

        public override bool CanFetchMore()
        {
            return cells_.Count < SubItemsCount;
        }

        public override void FetchMore(out AbstractItemModel model)
        {
            // Once every value has a cell, nothing is rebuilt and no model is reported.
            if (!CanFetchMore())
            {
                model = null;
                return;
            }

            if (cells_.Count == SubItemsCount)
            {
                model = null;
            }
            // Clearing first lets a partial list, for example one built by AddCell, be rebuilt
            // without duplicates.
            cells_.Clear();
            int index = 1;
            foreach (Value value in originalRow_.Values)
            {
                Data.Cell cell = null;

                if (value.Type == GALRALIX.DatabaseModel.DataType.Text)
                {
                    // Text is stored as UTF-16 bytes, matching the string constructor of
                    // PropertyCell.
                    Byte[] array = Encoding.Unicode.GetBytes(value.ToString());
                    cell = Cell.FromData(GALRALIX.DatabaseModel.Common.Data.ConvertType(value.Type), array);
                }
                else if (value.Type == GALRALIX.DatabaseModel.DataType.Number)
                {
                    // BitConverter writes the 32-bit value in machine byte order, so 5 becomes 05
                    // 00 00 00 on a little-endian machine.
                    Byte[] array = BitConverter.GetBytes((Int32) value.Number);
                    cell = Cell.FromData(GALRALIX.DatabaseModel.Common.Data.ConvertType(value.Type), array);

                }
                else if (value.Type == GALRALIX.DatabaseModel.DataType.Image)
                {
                    Image image = value.Image;
                    Byte[] array = null;
                    using (MemoryStream stream = new MemoryStream())
                    {
                        // The image is encoded in its own raw format, and the array below is sized
                        // to the encoded length.
                        value.Image.Save(stream, value.Image.RawFormat);
                        array = new Byte[stream.Length];
                        using (MemoryStream arrayStream = new MemoryStream(array))
                        {
                            GALRALIX.DatabaseModel.Disk.Utils.Copy(stream, arrayStream);
                        }
                    }

                    cell = Cell.FromData(GALRALIX.DatabaseModel.Common.Data.ConvertType(value.Type), array);

                }
                else if (value.Type == GALRALIX.DatabaseModel.DataType.DateTime)
                {
                    // The date container is marshaled into unmanaged memory and copied back, so
                    // the array holds exactly its marshaled layout of size bytes.
                    int size = Marshal.SizeOf(value.DateTime.DateTimeContainer);
                    Byte[] array = new Byte[size];
                    IntPtr pnt = Marshal.AllocHGlobal(size);
                    Marshal.StructureToPtr(value.DateTime.DateTimeContainer, pnt, true);
                    Marshal.Copy(pnt, array, 0, size);
                    Marshal.FreeHGlobal(pnt);

                    cell = Cell.FromData(GALRALIX.DatabaseModel.Common.Data.ConvertType(value.Type), array);

                }
                else
                {

                    // Any other type falls back to the UTF-16 bytes of its string form.
                    Byte[] array = Encoding.Unicode.GetBytes(value.ToString());
                    cell = Cell.FromData(GALRALIX.DatabaseModel.Common.Data.ConvertType(value.Type), array);
                }

                cells_.Add(cell);
                index++;
            }
            // The first cell is reported as the fetched model, or null for a row with no values.
            if (cells_.Count > 0)
            {
                model = cells_[0];
            }
            else
            {
                model = null;
            }
        }

        public override int CompareTo(object obj)
        {
            throw new NotImplementedException();
        }

        protected override IEnumerator<Data.Cell> GetCustomEnumerator()
        {
            // A row with no values gets the plain list enumerator; otherwise RowsEnumerator
            // receives the row and the cell list by reference.
            if (SubItemsCount == 0)
            {
                return cells_.GetEnumerator();
            }
            return new RowsEnumerator(this, ref cells_);
        }

        public override void Commit()
        {
        }
    }
}
