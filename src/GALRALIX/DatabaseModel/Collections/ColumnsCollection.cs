using System.Xml.Serialization;
using GALRALIX.DatabaseModel.Database;

namespace GALRALIX.DatabaseModel.Collections
{
    /// <summary>
    /// Strong typed collection of the columns
    /// </summary>
    public class ColumnsCollection : global::Model.Data.Collections.CollectionWithEvents<Column>
    {
        /// <summary>
        /// Gets the element of the collection by the name
        /// </summary>
        /// <param name="name">The name of the element</param>
        /// <returns>The element of the collection that has the given name</returns>
        public Column this[string name]
        {
            get
            {
                foreach (Column column in this)
                {
                    if (column.Title == name)
                        return column;
                }
                return null;
            }
        }
    }
}
