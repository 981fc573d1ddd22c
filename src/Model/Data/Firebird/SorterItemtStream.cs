using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Model.Data.Storage.Firebird;

namespace Model.Data.Firebird
{
    /// <summary>
    /// Input/Output stream for <see cref="Binary"/> data
    /// </summary>
    internal class SorterItemtStream : BinaryStream
    {
        /// <summary>
        /// Default and only binary constructor
        /// </summary>
        /// <param name="database">Database model</param>
        /// <param name="idBinary">Binary data ID</param>
        /// <param name="mode">Binary I/O mode</param>
        internal SorterItemtStream(StorageModel database, int idBinary, Binary.AccessMode mode) :
            base(database, idBinary, mode) { }

        /// <summary>
        /// Sorter item chunks are stored without encryption and without hashing, unlike the base
        /// stream, which hashes every chunk.
        /// </summary>
        protected override int AddData(byte[] data, bool lastRecord)
        {
            return FirebirdCaseWrapper.AddSorterItemData(model_, idBinary_, DataType.BinaryData, data, DataCryptType.Crypt_None);
        }

        protected override List<int> GetDataIds(int itemID)
        {
            return FirebirdCaseWrapper.GetSorterItemDataIds(model_, itemID);
        }

        /// <summary>
        /// This bypasses the base chunk cache, so a cache size has no effect for this stream.
        /// </summary>
        protected override byte[] GetDataArray(int idData)
        {
            return FirebirdCaseWrapper.GetSorterItemDataArray(model_, idData);
        }
    }
}
