/*
 * Turns the rows of an Android database cursor into a list, mapping each row with a function the
 * caller supplies.
 */
using System.Collections.Generic;
using Android.Database;
using System;

namespace Zendanix.Belmerel.XFDroidPlatform
{
    public static class ICursorExtensions
    {
        public static IList<T> ReadCursor<T>(this ICursor cursor, Func<ICursor,T> func)
        {
            var list = new List<T>();
            // Reading starts after the cursor's current position and leaves the cursor past the
            // last row, so a cursor with no rows gives an empty list.
            while (cursor.MoveToNext())
            {
                list.Add(func(cursor));
            }
            return list;
        }
    }
}
