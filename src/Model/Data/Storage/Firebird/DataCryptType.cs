namespace Model.Data.Storage.Firebird
{
    /// <summary>
    /// How the bytes in a DATA column are stored; the value is kept in the CRYPTED column.
    /// The readers unbox CRYPTED straight to this type, so it stays int-based.
    /// </summary>
    public enum DataCryptType
    {
        /// <summary>
        /// Plain bytes.
        /// </summary>
        Crypt_None = 0,
        /// <summary>
        /// Encrypted whole under the current service.
        /// </summary>
        Crypt_Full_Final,
        /// <summary>
        /// Encrypted whole under the Firebird service.
        /// </summary>
        Crypt_Full_Final_Old,
        /// <summary>
        /// Only the first block is encrypted under the current service.
        /// </summary>
        Crypt_Block_4K,
        /// <summary>
        /// Only the first block is encrypted under the Firebird service.
        /// </summary>
        Crypt_Block_4K_Old
    }
}
