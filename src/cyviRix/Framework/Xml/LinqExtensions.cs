/*
 * Adds overloads of Except, Intersect and Distinct that take a two-argument equality lambda
 * instead of an IEqualityComparer, wrapping the lambda in ObjectEqualityComparer. It also adds a
 * lazy reader that splits each line of a stream into fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace cyviRix.Framework.Xml
{
    public static class LinqExtensions
    {
        public static IEnumerable<TSource> Except<TSource>(
            this IEnumerable<TSource> listA,
            IEnumerable<TSource> listB,
            Func<TSource, TSource, bool> lambda)
        {
            // The wrapper's constant hash code puts every item in one bucket, so the lambda is
            // compared against every item already kept and the cost grows quadratically with list
            // size.
            return listA.Except(listB, new ObjectEqualityComparer<TSource>(lambda));
        }

        public static IEnumerable<TSource> Intersect<TSource>(
            this IEnumerable<TSource> listA,
            IEnumerable<TSource> listB,
            Func<TSource, TSource, bool> lambda)
        {
            return listA.Intersect(listB, new ObjectEqualityComparer<TSource>(lambda));
        }

        public static IEnumerable<TSource> Distinct<TSource>(
                    this IEnumerable<TSource> source,
                    Func<TSource, TSource, bool> predicate)
        {
            return source.Distinct(new ObjectEqualityComparer<TSource>(predicate));
        }

        public static IEnumerable<string[]> FieldsFromCSVLine(this StreamReader reader, char[] separator)
        {
            // This method is an iterator, so this null check runs when enumeration starts, not
            // when the method is called.
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            while (!reader.EndOfStream)
            {
                string nextLine = reader.ReadLine();
                // The split takes no account of quoting, so "a,b,,c" split on ',' gives four
                // fields, the third of them empty.
                yield return nextLine.Split(separator);
            }
        }
    }
}
