using System;

namespace GALRALIX.DatabaseModel.Database
{
    /// <summary>
    /// Display settings of one column of a grid.
    /// </summary>
    public class GridColumnSettings : ICloneable
    {
        private bool isSortedColumn_;

        public bool IsSortedColumn
        {
            get { return isSortedColumn_; }
            set { isSortedColumn_ = value; }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
