using GALRALIX.DatabaseModel.Database;
using Model.Data.Collections;

namespace GALRALIX.DatabaseModel.Collections
{
    /// <summary>
    /// Strong typed collection of the acquisition info entries
    /// </summary>
    public class AcqInfoCollection : CollectionWithEvents<AcqInfo>
    {
    }
}
