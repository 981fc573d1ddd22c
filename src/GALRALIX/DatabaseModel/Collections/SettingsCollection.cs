using GALRALIX.DatabaseModel.Database;
using Model.Data.Collections;

namespace GALRALIX.DatabaseModel.Collections
{
    /// <summary>
    /// Strong typed collection of the settings
    /// </summary>
    public class SettingsCollection : CollectionWithEvents<Settings>
    {
    }
}
