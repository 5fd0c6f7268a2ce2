/*
 * Turns XString values into display text from Android string resources. Arguments that are
 * XStrings are translated first, then all arguments are boxed as Java objects. A NoTranslate
 * string uses its key as literal text. Otherwise the key becomes a resource name and Android
 * formats it. A missing resource yields "TBD[key]".
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Android.Content.Res;
using Java.Lang;
using BrilaNor.Core.Utils;

namespace BrilaNor.XNative.Droid.Extensions;

public static class LocalizationExtensions
{
    public static string Translate(this XString s)
    {
        try
        {
            var translationParams = new Java.Lang.Object[] { };

            if (s.Args != null)
            {
                translationParams = s.Args
                            .Select(arg => arg is XString xStringArg ? xStringArg.Translate() : arg)
                            .Select(ToJava)
                            .ToArray();
            }

            if (s.NoTranslate)
            {
                // The key "empty", in any case, stands for an empty string. Other keys are used as
                // is and go through string.Format when there are arguments.
                var result = s.Key?.Equals("empty", StringComparison.CurrentCultureIgnoreCase) == true ? string.Empty : s.Key;
                return translationParams.Length > 0 ? string.Format(result!, translationParams) : result;
            }

            return Translate(s.Key, s.UseNonBreakingSpaces, translationParams);
        }
        catch (Resources.NotFoundException)
        {
            return "TBD[" + s.Key + "]";
        }
    }

    private static string Translate(string key, bool useNonBreakingSpaces, params Java.Lang.Object[] args)
    {
        var context = Microsoft.Maui.ApplicationModel.Platform.AppContext;
        // GetIdentifier returns 0 for an unknown name, and GetString then throws the
        // Resources.NotFoundException caught above. For example, the key "SaveButton" looks up
        // "saveButton".
        var resourceId = context.Resources!.GetIdentifier(ToLowerFirstChar(key), "string", context.PackageName);
        var text = context.GetString(resourceId, args);

        if (useNonBreakingSpaces)
        {
            // Replacing spaces with U+00A0 keeps the line from wrapping inside the text.
            text = text!.Replace(' ', '\u00A0');
        }

        return text;
    }

    private static Java.Lang.Object ToJava(object someObject)
    {
        // Only strings, ints, longs and null are accepted, and null becomes the text "null". Any
        // other type throws an exception that the NotFoundException handler does not catch.
        return someObject switch
        {
            string stringValue => new Java.Lang.String(stringValue),
            long longValue => Java.Lang.Long.ValueOf(longValue),
            int intValue => Java.Lang.Integer.ValueOf(intValue),
            null => new Java.Lang.String("null"),
            _ => throw new System.Exception($"tried to cast unknown type to Java object: {someObject.GetType()}")
        };
    }
    
    static string ToLowerFirstChar(string s)
    {
        if (s.Length < 2) return s.ToLower();
        var lowerFirstChar = char.ToLower(s[0]);
        return $"{lowerFirstChar}{s[1..]}";
    }
}
