namespace GALRALIX.DatabaseModel.Database
{
    /// <summary>
    /// Where the content of a binary value is kept: Internal in the .pds beside its node, External
    /// encrypted in the .ldo, View in the .viw. Internal is the default.
    /// </summary>
    public enum StorageType
    {
        Internal,
        External,
        View
    }
}
