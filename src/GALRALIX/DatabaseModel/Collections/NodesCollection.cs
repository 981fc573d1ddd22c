using GALRALIX.DatabaseModel.Database;
using Model.Data.Collections;

namespace GALRALIX.DatabaseModel.Collections
{
    /// <summary>
    /// Strong typed collection of the nodes
    /// </summary>
    public class NodesCollection : CollectionWithEvents<Node>
    {
    }
}
