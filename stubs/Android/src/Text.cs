// Stands in for Android.Text, Android.Text.Method/Style and Android.Views.InputMethods of
// Mono.Android: editable text, input types and filters, HTML read as plain text.
using Android.Views;
using Android.Widget;

namespace Android.Text
{
    [Flags]
    public enum InputTypes { Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, NumberFlagSigned = 0x1000, NumberFlagDecimal = 0x2000, TextVariationPassword = 0x80, TextVariationVisiblePassword = 0x90, TextVariationEmailAddress = 0x20, TextFlagMultiLine = 0x20000, TextFlagNoSuggestions = 0x80000, TextFlagCapSentences = 0x4000, NumberVariationPassword = 0x10 }

    public interface ISpanned : Java.Lang.ICharSequence { }
    public interface IEditable : ISpanned { void Clear(); IEditable Append(string text); }

    public class Editable : Java.Lang.Object, IEditable
    {
        string text;
        public Editable(string text) => this.text = text ?? "";
        public int Length() => text.Length;
        public char CharAt(int index) => text[index];
        public void Clear() => text = "";
        public IEditable Append(string value) { text += value; return this; }
        public override string ToString() => text;
    }

    public class SpannableString : Java.Lang.Object, ISpanned
    {
        readonly string text;
        public SpannableString(string text) => this.text = text ?? "";
        public SpannableString(Java.Lang.ICharSequence text) : this(text?.ToString()) { }
        public int Length() => text.Length;
        public char CharAt(int index) => text[index];
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) { }
        public override string ToString() => text;
    }

    [Flags]
    public enum SpanTypes { ExclusiveExclusive = 33, InclusiveExclusive = 17, ExclusiveInclusive = 34 }

    [Flags]
    public enum FromHtmlOptions { ModeLegacy = 0, ModeCompact = 63 }

    /// <summary>HTML read as its plain text, with line breaks for br and paragraph ends.</summary>
    public static class Html
    {
        public static ISpanned FromHtml(string source, FromHtmlOptions flags) => new SpannableString(PlainText(source));
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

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
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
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

    public interface IInputFilter : Android.Runtime.IJavaObject
    {
        Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) => Max = max;
        public int Max { get; }
        public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend) => null;
    }

}

namespace Android.Text.Method
{
    public interface IMovementMethod : Android.Runtime.IJavaObject { }
    public interface ITransformationMethod : Android.Runtime.IJavaObject { }
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }
    public class ScrollingMovementMethod : Java.Lang.Object, IMovementMethod { }
    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }
}

namespace Android.Text.Style
{
    public class ForegroundColorSpan : Java.Lang.Object { public ForegroundColorSpan(Android.Graphics.Color color) { } }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { ImeNull = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6, Previous = 7 }

    [Flags]
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    [Flags]
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    [Flags]
    public enum ShowSoftInputFlags { None = 0, Implicit = 1, Forced = 2 }

    /// <summary>The soft keyboard: whether it is shown, and for which view.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsAcceptingText => Shown;
        public bool Shown { get; private set; }
        public bool ShowSoftInput(View view, ShowFlags flags) { Shown = true; return true; }
        public bool ShowSoftInput(View view, ShowSoftInputFlags flags) { Shown = true; return true; }
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) { Shown = false; return true; }
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) => Shown = !Shown;
    }

    public interface IBinder : Android.Runtime.IJavaObject { }
}
