/*
 * Key/value properties of one tree node in a Firebird case. Each property is a pair of property
 * cells, a name and a value, stored in the database; ids_ keeps the row IDs of the pairs and is
 * refilled by every Load. Update reloads all pairs, rewrites matching values in place and inserts
 * names it does not find. Insert reuses name cells from a static cache. Enumeration goes through
 * PropertiesEnumerator, which takes a snapshot with one Load when it is created.
 */
using System;
using System.Collections.Generic;
using Model.Data.Storage.Firebird;
using System.Collections;

namespace Model.Data.Firebird
{
    /// <summary>
    /// 
    /// </summary>
    public class Properties : Data.Properties, IEnumerable<KeyValuePair<Data.PropertyCell, Data.PropertyCell>>
    {
        /// <summary>
        /// The cache is static and keyed by property name only, so all instances and all models
        /// share name cells until ClearCache empties it.
        /// </summary>
        private static Dictionary<string, object> cache_ = new Dictionary<string, object>();
        /// <summary>
        /// 
        /// </summary>
        Model.Data.Storage.Firebird.StorageModel model_;
        /// <summary>
        /// 
        /// </summary>
        /// <param name="model"></param>
        /// <param name="nodeID"></param>
        public Properties(StorageModel model, int nodeID)
            : base(nodeID)
        {
            model_ = model;
        }
        /// <summary>
        /// 
        /// </summary>
        public static void ClearCache()
        {
            cache_.Clear();
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public override void Add(Data.PropertyCell name, Data.PropertyCell value)
        {
            // Only the two cells' IDs are stored, so both cells must already have IDs. The row ID
            // that comes back is appended to ids_.
            ids_.Add(FirebirdCaseWrapper.AddProperty(model_, nodeID_, name.ID, value.ID));
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public override void Update(string name, string value)
        {
            // Each call reloads the whole list from the database. The list overload below does a
            // single Load for any number of pairs.
            List<KeyValuePair<Data.PropertyCell, Data.PropertyCell>> properties = this.Load();
            Update(name, value, properties);
        }
		/// <summary>
        /// 
        /// </summary>
        /// <param name="propertyList"></param>
        public override void Update(List<KeyValuePair<string,string>> propertyList)
        {
            List<KeyValuePair<Data.PropertyCell, Data.PropertyCell>> properties = Load();
            foreach (KeyValuePair<string,string> pair in propertyList)
            {
                Update(pair.Key, pair.Value, properties);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <param name="properties"></param>
        private void Update(string name, string value, List<KeyValuePair<Data.PropertyCell, Data.PropertyCell>> properties)
        {
            bool find = false;
            foreach (KeyValuePair<Data.PropertyCell, Data.PropertyCell> pair in properties)
            {
                // Names are matched by the name cell's ToString. Every pair with that name is
                // updated, not only the first. Each changed value cell is committed to the
                // database at once.
                if (pair.Key.ToString() == name)
                {
                    find = true;
                    pair.Value.SetData(value);
                    (pair.Value as PropertyCell).Commit();
                }
            }
            if (!find)
            {
                // For example, updating "Author" when only "Title" is stored finds no match, and a
                // new pair is inserted.
                Insert(name, value);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public override void Insert(string name, string value)
        {
            object data = null;
            // Only the name cell is cached. A new value cell is created on every insert.
            if (!cache_.TryGetValue(name, out data))
            {
                data = model_.Factory.CreatePropertyCell(name);
                cache_.Add(name, data);
            }
            Add(data as Data.PropertyCell, model_.Factory.CreatePropertyCell(value));
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        protected override IEnumerator<KeyValuePair<Data.PropertyCell, Data.PropertyCell>> GetCustomEnumerator()
        {
            // Each enumerator calls Load, so every foreach rereads the database and refreshes
            // ids_.
            return new PropertiesEnumerator(this);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetCustomEnumerator();
        }
        /// <summary>
        /// 
        /// </summary>
        public override void Clear()
        {
            // The in-memory IDs are dropped first, then all stored pairs of this node are removed
            // in the database.
            ids_.Clear();
            FirebirdCaseWrapper.ClearAllProperties(model_, nodeID_);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override List<KeyValuePair<Data.PropertyCell, Data.PropertyCell>> Load()
        {
            // ids_ is emptied before reading because GetProperties fills it by ref, alongside the
            // returned list.
            ids_.Clear();
            List<KeyValuePair<Data.PropertyCell, Data.PropertyCell>> properties = new List<KeyValuePair<Data.PropertyCell, Data.PropertyCell>>();
            FirebirdCaseWrapper.GetProperties(model_, nodeID_, ref properties, ref ids_);
            return properties;
        }
    }
    /// <summary>
    /// 
    /// </summary>
    public class PropertiesEnumerator : IEnumerator<KeyValuePair<Data.PropertyCell, Data.PropertyCell>>
    {
        /// <summary>
        /// 
        /// </summary>
        private List<KeyValuePair<Data.PropertyCell, Data.PropertyCell>> list_;
        /// <summary>
        /// 
        /// </summary>
        private int currentPosition_ = -1;
        /// <summary>
        /// 
        /// </summary>
        /// <param name="item"></param>
        public PropertiesEnumerator(Data.Properties item)
        {
            // The list is loaded once here. Changes made later are not seen until a new enumerator
            // is created.
            list_ = item.Load();
        }
        #region IEnumerator<PropertyCell> Members
        /// <summary>
        /// 
        /// </summary>
        public KeyValuePair<Data.PropertyCell, Data.PropertyCell> Current
        {
            get
            {
                // This is valid only after MoveNext has returned true. At -1 or past the end, the
                // list index throws ArgumentOutOfRangeException.
                return list_[currentPosition_];
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
        #region IEnumerator Members
        /// <summary>
        /// 
        /// </summary>
        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool MoveNext()
        {
            bool res = false;
            // The position keeps advancing past the end. With two pairs, the third MoveNext moves
            // to 2 and returns false.
            currentPosition_++;
            if (currentPosition_ < list_.Count)
            {
                res = true;
            }
            return res;
        }
        /// <summary>
        /// 
        /// </summary>
        public void Reset()
        {
            // Reset does not reload, so the same snapshot is walked again.
            currentPosition_ = -1;
        }
        #endregion
    }
}
