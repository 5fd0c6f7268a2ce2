// Stands in for Android.Text, Android.Text.Method/Style and Android.Views.InputMethods of
// Mono.Android: editable text, input types and filters, HTML read as plain text.
using Android.Views;
using Android.Widget;

namespace Android.Text
{
    [Flags]
    public enum InputTypes { Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, NumberFlagSigned = 0x1000, NumberFlagDecimal = 0x2000, TextVariationPassword = 0x80, TextVariationVisiblePassword = 0x90, TextVariationEmailAddress = 0x20, NumberVariationPassword = 0x10 }

    public interface ISpanned : Java.Lang.ICharSequence { }
    public interface IEditable : ISpanned { }

    public class Editable : Java.Lang.Object, IEditable
    {
        string text;
        public Editable(string text) => this.text = text ?? "";
        public override string ToString() => text;
    }

    public class SpannableString : Java.Lang.Object, ISpanned
    {
        readonly string text;
        public SpannableString(string text) => this.text = text ?? "";
        public override string ToString() => text;
    }

    [Flags]
    public enum FromHtmlOptions { }

    /// <summary>HTML read as its plain text, with line breaks for br and paragraph ends.</summary>
    public static class Html
    {
        /// <summary>
        /// The flags are ignored and all markup is lost: Android returns styled spans, here only
        /// plain text.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags) => new SpannableString(PlainText(source));

        public static string PlainText(string html)
        {
            var text = System.Text.RegularExpressions.Regex.Replace(html ?? "", @"<\s*br\s*/?>|</p>|</li>|</h\d>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            text = System.Text.RegularExpressions.Regex.Replace(text, "<[^>]+>", "");
            return System.Net.WebUtility.HtmlDecode(text).Trim();
        }
    }

    public interface ITextWatcher : Android.Runtime.IJavaObject
    {
        void AfterTextChanged(IEditable s);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(Java.Lang.ICharSequence text, int start, int before, int after) { Text = text?.ToString(); Start = start; BeforeCount = before; AfterCount = after; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) => Editable = editable;
        public IEditable Editable { get; }
    }

    public interface IInputFilter : Android.Runtime.IJavaObject { }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) => Max = max;
        public int Max { get; }
    }

}

namespace Android.Text.Method
{
    public interface IMovementMethod : Android.Runtime.IJavaObject { }
    public interface ITransformationMethod : Android.Runtime.IJavaObject { }
    public class ScrollingMovementMethod : Java.Lang.Object, IMovementMethod { }
    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }
}

namespace Android.Text.Style
{
    public class ForegroundColorSpan : Java.Lang.Object { }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Next = 5, Done = 6 }

    [Flags]
    public enum HideSoftInputFlags { None = 0 }

    /// <summary>The soft keyboard: whether it is shown, and for which view.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool Shown { get; private set; }
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) { Shown = false; return true; }
    }

    public interface IBinder : Android.Runtime.IJavaObject { }
}
