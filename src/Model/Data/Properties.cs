/*
 * Abstract base for an item's property list, which is enumerated as key/value pairs of
 * PropertyCell. Subclasses supply loading, adding, updating, inserting, clearing and the
 * enumerator, while this class keeps the node ID and a list of ids.
 */
using System.Collections;
using System.Collections.Generic;

namespace Model.Data
{
    /// <summary>
    /// Abstract base class for all properties of all meanings
    /// </summary>
    public abstract class Properties : IEnumerable<KeyValuePair<PropertyCell, PropertyCell>>
    {
        #region Variables
        protected int nodeID_ = 0;
        /// <summary>
        /// Count reports the size of this list, which is not necessarily the number of pairs the
        /// enumerator yields.
        /// </summary>
        protected List<int> ids_ = new List<int>();
        #endregion

        public Properties(int nodeID)
        {
            this.nodeID_ = nodeID;
        }

        #region IEnumerable<PropertyCell> Members

        public abstract List<KeyValuePair<PropertyCell, PropertyCell>> Load();
        public abstract void Add(PropertyCell name, PropertyCell value);
        public abstract void Update(string name, string value);
        public abstract void Update(List<KeyValuePair<string, string>> propertyList);
        public abstract void Insert(string name, string value);
        public abstract void Clear();
        protected abstract IEnumerator<KeyValuePair<PropertyCell, PropertyCell>> GetCustomEnumerator();

        #endregion
        #region Auxiliary Methods and Properties

        public int Count
        {
            get
            {
                return this.ids_.Count;
            }
        }

        public List<int> IDs
        {
            get
            {
                // Returns the list itself, so a caller that adds or removes ids also changes
                // Count.
                return this.ids_;
            }
        }

        public int NodeID
        {
            get
            {
                return nodeID_;
            }
        }

        #region IEnumerator<KeyValuePair<PropertyCell,PropertyCell>> Members

        /// <summary>
        /// Both enumerator forms go to GetCustomEnumerator, so a foreach over either interface
        /// yields the subclass's sequence.
        /// </summary>
        IEnumerator<KeyValuePair<PropertyCell, PropertyCell>> IEnumerable<KeyValuePair<PropertyCell, PropertyCell>>.GetEnumerator()
        {
            return GetCustomEnumerator();
        }

        #endregion

        #region IEnumerator Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetCustomEnumerator();
        }

        #endregion


        #endregion
    }
}
