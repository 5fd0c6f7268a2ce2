/*
 * Implements the core translation interface on Android by passing each key to the shared
 * LocalizationExtensions translation.
 */
using BrilaNor.Core.Interfaces;
using BrilaNor.Core.Utils;
using BrilaNor.XNative.Droid.Extensions;

namespace BrilaNor.XNative.Droid.Services
{
    public class AndroidTranslationProvider : ITranslationProvider
    {
        public string Translate(XString key)
        {
            return LocalizationExtensions.Translate(key);
        }
    }
}
