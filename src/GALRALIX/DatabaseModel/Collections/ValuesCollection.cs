/*
 * Keeps a row's values in an event-raising collection and, when the collection is about to be
 * cleared, calls Clear on every contained Value first.
 */
using System.Collections.Generic;
using GALRALIX.DatabaseModel.Database;
using System.Collections;
using Model.Data.Collections;

namespace GALRALIX.DatabaseModel.Collections
{
    public class ValuesCollection : CollectionWithEvents<Value>
    {
        public ValuesCollection() : base()
        {
            Clearing += new CollectionClear(ValuesCollection_Clearing);
        }

        public void ValuesCollection_Clearing()
        {
            IEnumerator<Value> e = GetEnumerator();
            while (e.MoveNext())
                e.Current.Clear();
        }
    }
}
