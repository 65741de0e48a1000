/*
 * Lists of Tuple values whose extra Add overloads build the tuple from separate items. These
 * overloads also let collection initializers be written as {{a, b}, {c, d}}, with one inner brace
 * pair per tuple. Each overload passes the new tuple to the inherited List.Add.
 */
using System;

namespace cyviRix.Framework.Util
{
    public class TupleList<T1, T2> : System.Collections.Generic.List<Tuple<T1, T2>>
    {
        public void Add(T1 item, T2 item2)
        {
            Add(new Tuple<T1, T2>(item, item2));
        }
    }

    public class TupleList<T1, T2, T3> : System.Collections.Generic.List<Tuple<T1, T2, T3>>
    {
        public void Add(T1 item, T2 item2, T3 item3)
        {
            Add(new Tuple<T1, T2, T3>(item, item2, item3));
        }
    }

    public class TupleList<T1, T2, T3, T4> : System.Collections.Generic.List<Tuple<T1, T2, T3, T4>>
    {
        public void Add(T1 item, T2 item2, T3 item3, T4 item4)
        {
            Add(new Tuple<T1, T2, T3, T4>(item, item2, item3, item4));
        }
    }

    public class TupleList<T1, T2, T3, T4, T5> : System.Collections.Generic.List<Tuple<T1, T2, T3, T4, T5>>
    {
        public void Add(T1 item, T2 item2, T3 item3, T4 item4, T5 item5)
        {
            Add(new Tuple<T1, T2, T3, T4, T5>(item, item2, item3, item4, item5));
        }
    }

    public class TupleList<T1, T2, T3, T4, T5, T6> : System.Collections.Generic.List<Tuple<T1, T2, T3, T4, T5, T6>>
    {
        public void Add(T1 item, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6)
        {
            Add(new Tuple<T1, T2, T3, T4, T5, T6>(item, item2, item3, item4, item5, item6));
        }
    }

    public class TupleList<T1, T2, T3, T4, T5, T6, T7> : System.Collections.Generic.List<Tuple<T1, T2, T3, T4, T5, T6, T7>>
    {
        public void Add(T1 item, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7)
        {
            Add(new Tuple<T1, T2, T3, T4, T5, T6, T7>(item, item2, item3, item4, item5, item6, item7));
        }
    }

    /// <summary>
    /// A Tuple with eight type arguments requires its last argument to be a tuple itself. The
    /// eighth item is therefore wrapped in Tuple&lt;T8&gt; and is read back as Rest.Item1.
    /// </summary>
    public class TupleList<T1, T2, T3, T4, T5, T6, T7, T8> : System.Collections.Generic.List<Tuple<T1, T2, T3, T4, T5, T6, T7, Tuple<T8>>>
    {
        public void Add(T1 item, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8)
        {
            Add(new Tuple<T1, T2, T3, T4, T5, T6, T7, Tuple<T8>>(item, item2, item3, item4, item5, item6, item7, new Tuple<T8>(item8)));
        }
    }
}
