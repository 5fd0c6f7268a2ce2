/*
 * Translates each key of a list into a string array, keeping the list's order.
 */
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace BrilaNor.XNative.Droid.Utils
{
    public static class StringUtils
    {
        public static string[] TranslateToArray(this List<XString> data)
        {
            return data.Select(x => x.Translate()).ToArray();
        }
    }
}
