using System;
using System.Xml.Serialization;

namespace GALRALIX.DatabaseModel.Database
{
    /// <summary>
    /// Base of the entities of the case. Each one gets a random positive id when it is made; the id
    /// is saved with it, keys the view storage of a value and decides equality.
    /// </summary>
    [XmlInclude(typeof(Value))]
    [XmlInclude(typeof(GridValue))]
    public class DataEntity : ICloneable, IComparable
    {
        private static Random random_ = new Random();

        public int id = NewId();

        /// <summary>
        /// The owner: a node for its value or grid, a grid for its rows, a bookmark for its
        /// children.
        /// </summary>
        [XmlIgnore]
        public DataEntity parent;

        private static int NewId()
        {
            lock (random_)
                return random_.Next(1, int.MaxValue);
        }

        public bool EqualsValue(object obj)
        {
            DataEntity entity = obj as DataEntity;
            return entity != null && entity.id == id;
        }

        protected void CopyTo(ref DataEntity entity)
        {
            entity.id = id;
            entity.parent = parent;
        }

        /// <summary>
        /// A shallow copy; subclasses that own data of their own override it.
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        public virtual int CompareTo(object obj)
        {
            DataEntity entity = obj as DataEntity;
            return entity == null ? 0 : id.CompareTo(entity.id);
        }
    }
}
