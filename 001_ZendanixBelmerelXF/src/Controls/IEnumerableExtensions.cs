using System.Collections;
using System.Collections.Generic;

namespace Zendanix.Belmerel.XF.Controls
{
    /// <summary>
    /// Helper functions for untyped enumerables.
    /// </summary>
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Gets the item at the given position, or null when there is none.
        /// </summary>
        /// <param name="enumerable">Enumerable.</param>
        /// <param name="index">Position of the item.</param>
        /// <returns>The item or null.</returns>
        public static object GetItemAt(this IEnumerable enumerable, int index)
        {
            // Walks from the start every call, so cost grows with the index; a negative or
            // too-large index returns null.
            IEnumerator enumerator = enumerable.GetEnumerator();
            int position = 0;
            while (enumerator.MoveNext())
            {
                if (position == index)
                {
                    // A null returned can also be a null element stored at that position.
                    return enumerator.Current;
                }
                position++;
            }
            return null;
        }

        /// <summary>
        /// Counts the items.
        /// </summary>
        /// <param name="enumerable">Enumerable.</param>
        /// <returns>Number of items.</returns>
        public static int GetCount(this IEnumerable enumerable)
        {
            // Enumerates the whole sequence; for a one-shot or lazy source this consumes or
            // re-runs it.
            IEnumerator enumerator = enumerable.GetEnumerator();
            int count = 0;
            while (enumerator.MoveNext())
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// Copies the items into a list.
        /// </summary>
        /// <param name="enumerable">Enumerable.</param>
        /// <returns>List of the items.</returns>
        public static List<object> GetList(this IEnumerable enumerable)
        {
            // Snapshot of the items at call time; later changes to the source are not reflected.
            IEnumerator enumerator = enumerable.GetEnumerator();
            List<object> list = new List<object>();
            while (enumerator.MoveNext())
            {
                list.Add(enumerator.Current);
            }
            return list;
        }
    }
}
