using System;

namespace Privevex.Noah.Modules
{
    internal static class TextValidation
    {
        internal static class Limits
        {
            /// <summary>
            /// The longest text the library stores.
            /// </summary>
            internal const int MaximumTextLength = 65535;

            /// <summary>
            /// True when the value's text is longer than MaximumTextLength; null counts as empty.
            /// </summary>
            internal static bool ExceedsMaximum<T>(T value)
            {
                return Convert.ToString(value).Length > MaximumTextLength;
            }
        }
    }
}
