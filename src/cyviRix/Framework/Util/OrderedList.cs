/*
 * SortedList from int position to text, in which AddUnique never overwrites an entry; on a taken
 * position it stores the value at the next free higher position instead.
 */
using System.Collections.Generic;

namespace cyviRix.Framework.Util
{
    public class OrderedList : SortedList<int, string>
    {
        public void AddUnique(int position, string value)
        {
            if (!ContainsKey(position))
            {
                Add(position, value);
            }
            else
            {
                // Walks upward one position at a time; with 1 and 2 taken, AddUnique(1, "x")
                // stores "x" at 3.
                while(true)
                {
                    var newPosition = position + 1;
                    position = newPosition;
                    if (!ContainsKey(newPosition))
                    {
                        Add(position, value);
                        break;
                    }
                }
            }
        }
    }
}
