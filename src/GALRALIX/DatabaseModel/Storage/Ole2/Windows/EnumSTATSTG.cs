/*
 * Adapts a Windows COM storage enumerator to the program's own IEnumSTATSTG by forwarding each
 * call and returning its int result code unchanged.
 */
using System.Runtime.InteropServices;


namespace GALRALIX.DatabaseModel.Storage.Ole2.Windows
{
    public class EnumSTATSTG : GALRALIX.DatabaseModel.Storage.IEnumSTATSTG
    {
        private Ole2.Windows.IEnumSTATSTG statEnum;

        public EnumSTATSTG(Ole2.Windows.IEnumSTATSTG statEnum)
        {
            this.statEnum = statEnum;
        }

        public int Next(int celt, out STATSTG rgVar, out int pceltFetched)
        {
            return (statEnum.Next(celt, out rgVar, out pceltFetched));
        }

        public int Skip(int celt)
        {
            return (statEnum.Skip(celt));
        }

        public int Reset()
        {
            return (statEnum.Reset());
        }

        /// <summary>
        /// The result code is returned as is, and the new COM enumerator is wrapped in a new
        /// adapter whatever that code is.
        /// </summary>
        public int Clone(out GALRALIX.DatabaseModel.Storage.IEnumSTATSTG retEnum)
        {
            Ole2.Windows.IEnumSTATSTG newEnum = null;
            int result = statEnum.Clone(out newEnum);
            retEnum = new EnumSTATSTG(newEnum);
            return (result);
        }

        /// <summary>
        /// Releases the COM reference; the adapter must not be used afterwards.
        /// </summary>
        public void Close()
        {
            System.Runtime.InteropServices.Marshal.ReleaseComObject(statEnum);
        }
    }
}
