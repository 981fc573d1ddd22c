namespace GALRALIX.DatabaseModel.OldConvertors
{
    /// <summary>
    /// Kind of a device entity; backups carry none, so LoadedEntity.GetType gives null.
    /// </summary>
    public class DeviceEntityType
    {
    }
}
