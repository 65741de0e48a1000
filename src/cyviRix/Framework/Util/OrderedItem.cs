/*
 * Pairs a value with a short display order and lets lists of these pairs be searched by the bare
 * value. Equality and hashing defer to the wrapped value. The OrderedItemUty extension methods
 * scan a List<OrderedItem<T>> from the start and compare each Item with Equals.
 */
using System.Collections.Generic;

namespace cyviRix.Framework.Util
{
          /// <summary>
    /// Used for list select controls where the list items may have a associated order value to help with list ordering.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class OrderedItem<T> 
    {
        protected T item;
        protected short displayOrder;

        public OrderedItem(T item, short displayOrder)
        {
            this.item = item;
            this.displayOrder = displayOrder;
        }

        public T Item
        {
            get { return item; }
        }

        public short DisplayOrder
        {
            get { return displayOrder; }
        }

        public override bool Equals(object obj)
        {
            // Comparing with a bare T uses the item's Equals, so new OrderedItem<string>("a",
            // 1).Equals("a") is true. Compared with another OrderedItem, it falls back to
            // reference equality.
            if (item != null && obj is T)
                return item.Equals(obj);
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            if (item == null) return 0;
            return item.GetHashCode();
        }
    }

    public static class OrderedItemUty
    {
        public static bool Contains<T>(this List<OrderedItem<T>> list, T item)
        {
            foreach (OrderedItem<T> orderedItem in list)
            {
                // Every entry's Item must be non-null, because Equals is called on it.
                if (orderedItem.Item.Equals(item))
                    return true;
            }
            return false;
        }

        public static List<T> Items<T>(this List<OrderedItem<T>> list)
        {
            List<T> items = new List<T>();
            foreach (OrderedItem<T> orderedItem in list)
            {
                items.Add(orderedItem.Item);
            }
            return items;
        }

        public static OrderedItem<T> Find<T>(this List<OrderedItem<T>> list, T item)
        {
            foreach (OrderedItem<T> orderedItem in list)
            {
                if (orderedItem.Item.Equals(item))
                    return orderedItem;
            }
            return null;
        }

        public static short GetDisplayOrder<T>(this List<OrderedItem<T>> list, T item)
        {
            // Returns 0 both for a missing item and for an item stored with order 0.
            OrderedItem<T> orderItem = Find(list, item);
            if (orderItem == null)
                return 0;
            return orderItem.DisplayOrder;
        }
    }
}
