using System.Collections.Generic;

namespace GALRALIX.DatabaseModel.Database
{
    /// <summary>
    /// A search result kept in the view: the nodes found.
    /// </summary>
    public class FindResult
    {
        private List<Node> nodes_ = new List<Node>();

        public List<Node> Nodes
        {
            get { return this.nodes_; }
            set { this.nodes_ = value; }
        }
    }
}
