/*
 * Adds a null-or-empty test for sequences and a string-to-XString helper.
 */
using System.Linq;
using System.Collections.Generic;

namespace BrilaNor.Core.Utils
{
	public static class ObjectExtensions
	{
		public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
		{
			switch (enumerable)
			{
				case null:
					return true;
				// Collections report emptiness through Count without enumerating. Other sequences
				// start an enumeration through Any.
				case ICollection<T> coll:
					return coll.Count < 1;
				default:
					return !enumerable.Any();
			}
		}

		public static XString Literal(this string literalString) => XString.Literal(literalString);
	}
}
