/*
 * An exception with a fixed message for a missing or empty response from Google.
 */
using System;

namespace Bridezo.Google
{
    public class GoogleResponseNullException : Exception
    {
        public GoogleResponseNullException()
            : base("No or empty response received from Google.")
        {
        }
    }
}
