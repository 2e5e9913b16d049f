/*
 * Guard helpers that throw ArgumentException or InvalidOperationException only when the given
 * condition is true.
 */
using System;
using System.Globalization;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    public static class ExceptionHelper
    {
        public static void ThrowArgumentExceptionIf(bool condition, string message, string parameterName)
        {
            if(condition)
            {
                throw new ArgumentException(message, parameterName);
            }
        }

        public static void ThrowInvalidOperationExceptionIf(bool condition, string message)
        {
            if(condition)
            {
                // The message still passes through string.Format, so any literal braces in it must
                // be doubled.
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, message));
            }
        }

        public static void ThrowInvalidOperationExceptionIf(bool condition, string messageLayout, params object[] args)
        {
            if(condition)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, messageLayout, args));
            }
        }
    }
}
