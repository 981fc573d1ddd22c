using System.IO;
using GALRALIX.DatabaseModel.Database;

namespace GALRALIX.DatabaseModel.Disk
{
    /// <summary>
    /// Write stream of a value in the Old service, where streams cannot be written piecewise: the
    /// content is gathered in memory and saved whole beside the node on Close, and the value is
    /// then read from there.
    /// </summary>
    public class OldStream : MemoryStream
    {
        private Value value_;

        public OldStream(Value value)
        {
            value_ = value;
        }

        public override void Close()
        {
            if (value_ != null)
            {
                value_.Node.Wrapper.SaveToStream(value_.Node.PhisicalName + value_.Name, ToArray());
                value_.StorageType = StorageType.Internal;
                value_ = null;
            }
            base.Close();
        }
    }
}
