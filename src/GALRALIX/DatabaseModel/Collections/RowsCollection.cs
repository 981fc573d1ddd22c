using GALRALIX.DatabaseModel.Database;
using Model.Data.Collections;

namespace GALRALIX.DatabaseModel.Collections
{
    /// <summary>
    /// Strong typed collection of the rows
    /// </summary>
    public class RowsCollection : CollectionWithEvents<Row>
    {
    }
}
