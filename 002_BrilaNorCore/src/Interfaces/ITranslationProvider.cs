/*
 * Turns an XString key into displayed text.
 */
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Interfaces
{
    public interface ITranslationProvider
    {
        public string Translate(XString key);
    }
}
