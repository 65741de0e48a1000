/*
 * Adapts a two-argument predicate into an EqualityComparer so that LINQ set operators can use it.
 */
using System;
using System.Collections.Generic;

namespace cyviRix.Framework.Xml
{
    public class ObjectEqualityComparer<T> : EqualityComparer<T>
    {
        private Func<T, T, bool> predicate;

        public ObjectEqualityComparer(Func<T, T, bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool Equals(T x, T y)
        {
            // A null on either side is never equal, not even null against null, so the predicate
            // never receives null.
            return x != null && y != null && this.predicate(x, y);
        }

        public override int GetHashCode(T obj)
        {
            // The constant hash forces every item into one bucket, which leaves the predicate
            // alone to decide equality.
            return 0;
        }
    }
}
