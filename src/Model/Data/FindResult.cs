using System;
using System.Collections.Generic;

namespace Model.Data
{
    /// <summary>
    /// Search class. Need for storing information about search result
    /// </summary>
    public class FindResult
    {
        private List<AbstractItemModel> nodes_;
        private string creationTime_;
        private int countResults_;
        private SearchSettings settings_;

        /// <summary>
        /// Starts with an empty list and zero count; CreationTime is local time in the current
        /// culture's format.
        /// </summary>
        public FindResult()
        {
            this.Nodes = new List<AbstractItemModel>();
            this.CreationTime = DateTime.Now.ToString();
            this.CountResults = 0;
        }

        /// <summary>
        /// Found nodes
        /// </summary>
        public List<AbstractItemModel> Nodes
        {
            get { return this.nodes_; }
            set { this.nodes_ = value; }
        }
        /// <summary>
        /// Creation time of the search result
        /// </summary>
        public string CreationTime
        {
            get { return this.creationTime_; }
            set { this.creationTime_ = value; }
        }
        /// <summary>
        /// Count of search results
        /// </summary>
        public int CountResults
        {
            // Settable on its own, so setting it directly can make it differ from Nodes.Count.
            get { return this.countResults_; }
            set { this.countResults_ = value; }
        }

        public SearchSettings SearchSettings
        {
            get { return this.settings_; }
            set { this.settings_ = value; }
        }

        /// <summary>
        /// Keeps CountResults equal to the number of added nodes. A node that is not an
        /// AbstractItemModel is still added as null and counted.
        /// </summary>
        public void AddNode(object node)
        {
            this.Nodes.Add(node as AbstractItemModel);
            this.CountResults = this.CountResults + 1;
        }
    }
}
