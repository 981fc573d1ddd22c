/*
 * A grid row holding one Value per column of its parent GridValue, plus settings that are left out
 * of XML. Cells are found by position or by matching a column. Clone copies the entity part, the
 * settings and every value.
 */
using System;
using System.Collections.Generic;
using GALRALIX.DatabaseModel.Collections;
using System.Xml.Serialization;

namespace GALRALIX.DatabaseModel.Database
{
    public class Row : DataEntity, ICloneable
    {
        #region Fields

        ValuesCollection values = new ValuesCollection();
        private Settings settings;

        #endregion

        #region Methods
        public Row()
        {
            settings = new Settings();
        }

        public override string ToString()
        {
            return id.ToString();
        }

        public void AddValue(Value newValue)
        {
            Values.Add(newValue);
        }

        public void Clear()
        {
            Values.Clear();
        }
        #endregion



        [XmlIgnore]
        public Settings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        public ValuesCollection Values
        {
            get { return values; }
        }

        /// <summary>
        /// Finds the column's position among the parent grid's columns with EqualsValue and returns
        /// the value at that index, so values must be kept in column order. No match gives null.
        /// The parent must be a GridValue.
        /// </summary>
        public Value this[Column column]
        {
            get
            {
                int i = 0;
                foreach (Column curColumn in ((GridValue)parent).Columns)
                {
                    if (curColumn.EqualsValue(column))
                        return values[i];
                    i++;
                }
                return null;
            }
        }


        public Value this[int column]
        {
            get { return values[column]; }
        }

        #region ManageByXML
        protected void CopyTo(ref Row row)
        {
            if (settings != null)
                row.settings = (Settings)settings.Clone();
            foreach (Value value in values)
                row.values.Add((Value)value.Clone());
        }

        /// <summary>
        /// Each value is copied through Value.Clone, so cloning a row that holds a Binary, Image or
        /// Sound value throws InvalidOperationException.
        /// </summary>
        public override object Clone()
        {
            Row clone = new Row();
            DataEntity entity = clone;
            base.CopyTo(ref entity);
            CopyTo(ref clone);
            return clone;
        }
        #endregion

    }
}
