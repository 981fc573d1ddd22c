/*
 * A sequentially laid-out struct for marshalling storage element info; its STATSTG property copies
 * the name, type and size into a new STATSTG.
 */
using System.Runtime.InteropServices;


namespace GALRALIX.DatabaseModel.Storage.Ole2.Linux.Import.Marshallable
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Stat
    {
        string name;
        int type;
        long cbSize;

        public STATSTG STATSTG
        {
            get
            {
                return new STATSTG()
                {
                    pwcsName = name,
                    type = type,
                    cbSize = cbSize
                };
            }
        }
    }
}
