/*
 * Carries a text key with format arguments and display flags; Literal marks the key as text to
 * show untranslated, while FromString leaves it translatable.
 */
namespace BrilaNor.Core.Utils
{
    public class XString
    {

        public string Key { get; }
        public bool NoTranslate { get; set; }

        /// <summary>
        /// Only the two factories set this; the constructor leaves it null.
        /// </summary>
        public object[] Args { get; private set; }

        public bool UseNonBreakingSpaces { get; set; }

        public XString(string key)
        {
            this.Key = key;
        }

        public static XString Literal(string literalString, params object[] args)
        {
            return new XString(literalString) { NoTranslate = true, Args = args };
        }

        public static XString FromString(string formatKey, params object[] arguments)
        {
            return new XString(formatKey) { Args = arguments };
        }
    }
}
