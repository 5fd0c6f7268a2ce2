// Stands in for Android.Content.Res of Mono.Android: the app's resources as the build copies them
// into the output folder (res/R.txt from aapt, res/values/*.xml, res/layout/*.xml ...).
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Android.Content.Res
{
    public partial class Resources : Java.Lang.Object
    {
        static Resources app;
        /// <summary>The app's resources, read once from the output folder's res/.</summary>
        public static Resources App => app ??= new Resources(Path.Combine(AppContext.BaseDirectory, "res"));

        readonly Dictionary<(string type, string name), int> ids = new();
        readonly Dictionary<int, (string type, string name)> names = new();
        readonly Dictionary<string, string> strings = new();
        readonly Dictionary<string, string> colors = new();
        readonly Dictionary<string, string> dimens = new();

        public Resources(string folder)
        {
            Folder = folder;
            var rtxt = Path.Combine(folder, "R.txt");
            if (File.Exists(rtxt))
            {
                foreach (var line in File.ReadLines(rtxt))
                {
                    var p = line.Split(' ');
                    if (p.Length == 4 && p[0] == "int")
                    {
                        var id = Convert.ToInt32(p[3], 16);
                        ids[(p[1], p[2])] = id;
                        names[id] = (p[1], p[2]);
                    }
                }
            }
            var values = Path.Combine(folder, "values");
            if (Directory.Exists(values))
            {
                foreach (var file in Directory.GetFiles(values, "*.xml"))
                {
                    foreach (var e in XDocument.Load(file).Root!.Elements())
                    {
                        var name = (string)e.Attribute("name");
                        switch (e.Name.LocalName)
                        {
                            case "string": strings[name] = Unescape(string.Concat(e.Nodes())); break;
                            case "color": colors[name] = e.Value.Trim(); break;
                            case "dimen": dimens[name] = e.Value.Trim(); break;
                        }
                    }
                }
            }
            var manifest = Path.Combine(folder, "AndroidManifest.xml");
            PackageName = File.Exists(manifest) ? (string)XDocument.Load(manifest).Root!.Attribute("package") : "app";
        }

        public string Folder { get; }
        public string PackageName { get; }
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        /// <summary>
        /// defPackage is ignored, so only names listed in the app's R.txt are found; Android also
        /// accepts names given as package:type/name.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) =>
            ids.TryGetValue((defType, name.Replace('.', '_')), out var id) ? id : 0;

        public (string type, string name) Name(int id, string type)
        {
            if (!names.TryGetValue(id, out var n) || (type != null && n.type != type))
            {
                throw new NotFoundException($"Resource ID #0x{id:x}");
            }
            return n;
        }

        /// <summary>The file of a layout, menu, anim, drawable ... resource.</summary>
        public string FilePath(int id)
        {
            var (type, name) = Name(id, null);
            var dir = Directory.GetDirectories(Folder, type + "*").FirstOrDefault(d => Directory.GetFiles(d, name + ".*").Length > 0);
            return dir == null ? null : Directory.GetFiles(dir, name + ".*")[0];
        }

        public string GetString(int id) => GetText(id, "string");

        public string GetString(int id, params Java.Lang.Object[] formatArgs) =>
            JavaFormat(GetString(id), formatArgs.Select(a => a is Java.Lang.Boxed b ? b.Value : a).ToArray());

        public string GetText(int id, string type = "string")
        {
            var name = Name(id, type).name;
            return strings.TryGetValue(name, out var s) ? Resolve(s) : throw new NotFoundException("String resource " + name);
        }

        /// <summary>
        /// A color name missing from the values files throws KeyNotFoundException here, where
        /// Android throws Resources.NotFoundException; the theme is ignored.
        /// </summary>
        public int GetColor(int id, Theme theme) => ParseColor(Resolve(colors[Name(id, "color").name]));

        /// <summary>
        /// Math.Round rounds halves to even (2.5 gives 2), where Android rounds halves away from
        /// zero and gives at least 1 for a non-zero size under one pixel.
        /// </summary>
        public int GetDimensionPixelSize(int id) => (int)Math.Round(ParseDimension(Resolve(dimens[Name(id, "dimen").name])));

        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) =>
            new Android.Graphics.Drawables.Drawable { ResourceName = Name(id, null).name };

        /// <summary>A value as written in XML: a reference such as @string/x is followed.</summary>
        public string Resolve(string value)
        {
            var m = value == null ? null : Regex.Match(value, @"^@(\+?)(\w+)/([\w.]+)$");
            if (m == null || !m.Success) return value;
            var name = m.Groups[3].Value;
            return m.Groups[2].Value switch
            {
                "string" => strings.TryGetValue(name, out var s) ? Resolve(s) : value,
                "color" => colors.TryGetValue(name, out var c) ? Resolve(c) : value,
                "dimen" => dimens.TryGetValue(name, out var d) ? Resolve(d) : value,
                _ => value
            };
        }

        /// <summary>The id that an @id/x, @+id/x (or any @type/name) reference stands for.</summary>
        public int ResolveId(string reference)
        {
            var m = Regex.Match(reference ?? "", @"^@\+?(?:android:)?(\w+)/([\w.]+)$");
            if (!m.Success) return 0;
            if (reference.Contains("android:"))
            {
                return Android.Resource.Framework(m.Groups[1].Value, m.Groups[2].Value);
            }
            return GetIdentifier(m.Groups[2].Value, m.Groups[1].Value, PackageName);
        }

        public static int ParseColor(string value)
        {
            var hex = value.TrimStart('#');
            if (hex.Length == 6) hex = "FF" + hex;
            if (hex.Length == 3) hex = "FF" + string.Concat(hex.Select(c => $"{c}{c}"));
            return (int)uint.Parse(hex, NumberStyles.HexNumber);
        }

        public float ParseDimension(string value)
        {
            var m = Regex.Match(value ?? "0", @"^(-?[\d.]+)\s*(dp|dip|sp|px|pt)?$");
            var number = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            // Both sp and pt are multiplied by Density, unlike Android, which scales sp by the
            // font scale and pt by the screen's dpi over 72; units such as in or mm do not match
            // and make float.Parse throw.
            return m.Groups[2].Value is "px" or "" ? number : number * DisplayMetrics.Density;
        }

        static string Unescape(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[^1] == '"') s = s[1..^1];
            return Regex.Replace(s, @"\\(.)", m => m.Groups[1].Value switch { "n" => "\n", "t" => "\t", var c => c })
                .Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
        }

        /// <summary>java.lang.String.format for the conversions resource strings use: s, d, f, %, n.</summary>
        public static string JavaFormat(string format, object[] args)
        {
            var next = 0;
            return Regex.Replace(format, @"%(\d+\$)?([-#+ 0,(]*)(\d+)?(\.\d+)?([a-zA-Z%])", m =>
            {
                var conversion = m.Groups[5].Value;
                if (conversion == "%") return "%";
                if (conversion == "n") return "\n";
                var index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value.TrimEnd('$')) - 1 : next++;
                var arg = index < args.Length ? args[index] : throw new FormatException("Missing format argument " + m.Value);
                var text = conversion switch
                {
                    "d" => Convert.ToInt64(arg, CultureInfo.InvariantCulture).ToString(CultureInfo.CurrentCulture),
                    "f" => Convert.ToDouble(arg, CultureInfo.InvariantCulture).ToString("F" + (m.Groups[4].Success ? m.Groups[4].Value[1..] : "6"), CultureInfo.CurrentCulture),
                    _ => arg?.ToString() ?? "null"
                };
                var width = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0;
                // Only the '-' flag acts; other flags such as 0 or , are read but ignored, unlike
                // Java.
                return m.Groups[2].Value.Contains('-') ? text.PadRight(width) : text.PadLeft(width);
            });
        }

        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        public class Theme : Java.Lang.Object
        {
            public bool ResolveAttribute(int resid, Android.Util.TypedValue outValue, bool resolveRefs)
            {
                // Every attribute gives 56 and true, where Android looks the attribute up in the
                // theme.
                outValue.Data = 56;
                return true;
            }
        }
    }

    public class DisplayMetrics : Android.Util.DisplayMetrics { }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 1;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public int DensityDpi { get; set; } = 160;
    }

    public class TypedValue : Java.Lang.Object
    {
        public int Data { get; set; }
        /// <summary>
        /// data is taken as a plain number times Density, unlike Android, where it is a packed
        /// complex value with unit and radix.
        /// </summary>
        public static int ComplexToDimensionPixelSize(int data, DisplayMetrics metrics) => (int)(data * metrics.Density);
    }

    public interface IAttributeSet : Android.Runtime.IJavaObject { }
}

namespace Android
{
    /// <summary>The framework's own resources (android.R) that the app names, with their ids.</summary>
    public static class Resource
    {
        public static class Id
        {
            public const int Content = 0x01020002;
            public const int Home = 0x0102002c;
            public const int Text1 = 0x01020014;
        }

        public static class Layout
        {
            public const int SimpleSpinnerItem = 0x01090008;
        }

        internal static int Framework(string type, string name) => (type, name) switch
        {
            ("id", "content") => Id.Content,
            ("id", "home") => Id.Home,
            ("id", "text1") => Id.Text1,
            _ => 0
        };
    }
}
