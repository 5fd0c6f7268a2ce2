/*
 * Sequence helpers: splitting into fixed-size lists, and running separate actions for the first,
 * middle and last elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrilaNor.Core.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Yields a new list each time batchSize items collect, then any remainder, so 5 items with
        /// size 2 give [a,b], [c,d], [e].
        /// </summary>
        public static IEnumerable<List<T>> Batch<T>(this IEnumerable<T> collection, int batchSize)
        {
            List<T> nextbatch = new List<T>(batchSize);
            foreach (T item in collection)
            {
                nextbatch.Add(item);
                if (nextbatch.Count == batchSize)
                {
                    yield return nextbatch;
                    nextbatch = new List<T>(batchSize);
                }
            }
            if (nextbatch.Count > 0)
                yield return nextbatch;
        }

        /// <summary>
        /// A single item gets only first; two items get first and last; four items get first, two
        /// middle calls and last. An empty sequence calls nothing.
        /// </summary>
        public static void Each<T>(this IEnumerable<T> xs, Action<T> first, Action<T> middle, Action<T> last)
        {
            if (xs.Any())
            {
                first(xs.First());
            }
            if (xs.Count() > 2)
            {
                foreach (T item in xs.Skip(1).Take(xs.Count() - 2))
                {
                    middle(item);
                }
            }
            if (xs.Count() > 1)
            {
                last(xs.Last());
            }
        }
    }
}
