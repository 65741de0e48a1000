/*
 * Exercises the framework's collection helpers, PredicateBuilder, the Notification result list, a
 * serialized clone of NameObjectCollection and an eight-item TupleList; each test builds its input
 * in place and checks the results with xUnit asserts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using cyviRix.Framework.Util;
using cyviRix.Framework.Xml;
using Xunit;

namespace Framework.Tests
{
    public class CollectionTests
    {
        [Fact]
        public void CollectionHelpersWork()
        {
            var ordered = new OrderedList();
            ordered.AddUnique(1, "a");
            // Values a, b, c against keys 1, 2, 3 mean that b, asked for the taken key 1, is
            // expected at 2, and c, asked for 2, at 3.
            ordered.AddUnique(1, "b");
            ordered.AddUnique(2, "c");
            Assert.Equal(new[] { 1, 2, 3 }, ordered.Keys);
            Assert.Equal("a,b,c", ordered.Values.ItemsToString());

            var tracked = new TrackedLists<int>(false);
            tracked.AddTrackedItem("x", 1);
            tracked.AddTrackedItem("x", 1);
            Assert.Single(tracked.GetTrackedList("x"));
            Assert.Null(tracked.GetTrackedList("y"));

            var items = new List<OrderedItem<string>> { new OrderedItem<string>("a", 5) };
            Assert.Equal(5, items.GetDisplayOrder("a"));
            Assert.True(items.Contains("a"));

            // Traced over 0 to 10: False OR i > 8 OR i < 2 keeps 0, 1, 9 and 10, and the odd test
            // then leaves 1 and 9.
            var filter = PredicateBuilder.False<int>().Or(i => i > 8).Or(i => i < 2).And(i => i % 2 == 1);
            Assert.Equal(new[] { 1, 9 }, Enumerable.Range(0, 11).Where(filter.Compile()));
            // Seven items in batches of three give two full batches and a last batch of one.
            Assert.Equal(new[] { 3, 3, 1 }, Enumerable.Range(0, 7).Batch(3).Select(b => b.Count()));
            Assert.Equal(new[] { "a" }, new[] { "a", "B" }.Except(new[] { "b" }, (x, y) => string.Equals(x, y, StringComparison.OrdinalIgnoreCase)));
            Assert.True(CollectionUtilities.IsNullOrEmpty((IList)null));

            var note = new Notification();
            note.AddError("bad");
            note.AddInfo("fine");
            Assert.True(note.HasErrors());
            Assert.False(note.Errors()[0].Success());
            Assert.Equal("bad", Notification.AppendReasonByType(note, Notification.Result.ResultType.Error));
        }

        [Fact]
        public void NameObjectCollectionSurvivesSerialization()
        {
            var names = new NameObjectCollection { { "a", 1 }, { "b", "two" } };
            var back = (NameObjectCollection)SerializationLib.Clone(names);
            Assert.Equal(new[] { "a", "b" }, back.AllKeys);
            Assert.Equal("two", back["b"]);
        }

        [Fact]
        public void EightItemTupleListAdds()
        {
            var list = new TupleList<int, int, int, int, int, int, int, string>();
            list.Add(1, 2, 3, 4, 5, 6, 7, "eight");
            Assert.Equal("(1, 2, 3, 4, 5, 6, 7, eight)", list[0].ToString());
        }

        [Fact]
        public void AppendReasonsSeparatesEachKind()
        {
            var note = new Notification();
            note.AddInfo("i");
            note.AddError("e");
            note.AddWarning("w");
            // The items are added as info, error, warning, but the expected text lists errors
            // first, then warnings, then infos.
            Assert.Equal("e;w;i", Notification.AppendReasons(note, ";"));
        }
    }
}
