/*
 * Runs the action on each element in enumeration order; an exception from the action stops the
 * loop early.
 */
using System;
using System.Collections.Generic;


namespace BrilaNor.Core.Utils
{
    public static class EachUtil
    {
        public static void Each<T>(this IEnumerable<T> things, Action<T> action)
        {
            foreach (var thing in things)
            {
                action.Invoke(thing);
            }
        }
    }
}
