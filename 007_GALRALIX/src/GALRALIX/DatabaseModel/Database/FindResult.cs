using System;
using System.Collections.Generic;

namespace GALRALIX.DatabaseModel.Database
{
    /// <summary>
    /// A search result kept in the view: the nodes found, when, and with which settings.
    /// </summary>
    public class FindResult
    {
        private List<Node> nodes_ = new List<Node>();
        private string creationTime_ = DateTime.Now.ToString();
        private int countResults_;
        private SearchSettings settings_;

        public List<Node> Nodes
        {
            get { return this.nodes_; }
            set { this.nodes_ = value; }
        }

        public string CreationTime
        {
            get { return this.creationTime_; }
            set { this.creationTime_ = value; }
        }

        public int CountResults
        {
            get { return this.countResults_; }
            set { this.countResults_ = value; }
        }

        public SearchSettings SearchSettings
        {
            get { return this.settings_; }
            set { this.settings_ = value; }
        }

        public void AddNode(Node node)
        {
            this.Nodes.Add(node);
            this.CountResults = this.CountResults + 1;
        }
    }
}
