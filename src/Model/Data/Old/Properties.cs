/*
 * Exposes the name/value rows of a legacy node's Property grid as pairs of property cells. Load
 * reads the grid afresh on every call and refills ids_ with the row ids. Enumeration calls Load
 * each time, so nothing is cached between passes.
 */
namespace Model.Data.Old
{
    using System;
    using System.Collections.Generic;
    using GALRALIX.DatabaseModel.Database;

    /// <summary>
    /// Name/Value properties of a legacy node, read from the grid of its Property node. They are
    /// read-only: adding, updating, inserting and clearing throw NotSupportedException.
    /// </summary>
    public class Properties : Data.Properties
    {
        protected Node node_;

        /// <summary>
        /// The node must not be null, since its id is read for the base class.
        /// </summary>
        public Properties(Node node)
            : base(node.id)
        {
            node_ = node;
        }

        /// <summary>
        /// One pair per grid row, both as text; a node without properties gives none.
        /// </summary>
        public override List<KeyValuePair<Data.PropertyCell, Data.PropertyCell>> Load()
        {
            List<KeyValuePair<Data.PropertyCell, Data.PropertyCell>> result = new List<KeyValuePair<Data.PropertyCell, Data.PropertyCell>>();
            // Clearing first keeps ids_ in step with the result, so ids_[k] is the id of the row
            // behind result[k].
            ids_.Clear();
            if (node_.Property != null)
            {
                // The direct cast throws InvalidCastException if the Property node's data is not a
                // GridValue. In each row, values 0 and 1 are taken as name and value.
                foreach (GALRALIX.DatabaseModel.Database.Row row in ((GridValue)node_.Property.DataEntity).Rows)
                {
                    ids_.Add(row.id);
                    result.Add(new KeyValuePair<Data.PropertyCell, Data.PropertyCell>(new PropertyCell(row.Values[0].ToString()),
                                                                                      new PropertyCell(row.Values[1].ToString())));
                }
            }
            return result;
        }

        public override void Add(Data.PropertyCell name, Data.PropertyCell value)
        {
            throw new NotSupportedException();
        }

        public override void Update(string name, string value)
        {
            throw new NotSupportedException();
        }

        public override void Update(List<KeyValuePair<string, string>> propertyList)
        {
            throw new NotSupportedException();
        }

        public override void Insert(string name, string value)
        {
            throw new NotSupportedException();
        }

        public override void Clear()
        {
            throw new NotSupportedException();
        }

        protected override IEnumerator<KeyValuePair<Data.PropertyCell, Data.PropertyCell>> GetCustomEnumerator()
        {
            // Each enumeration reloads the grid, so changes to it show on the next pass.
            return Load().GetEnumerator();
        }
    }
}
