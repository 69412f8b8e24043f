/*
 * Defines two exception types that add nothing to Exception beyond passing their message to the
 * base constructor.
 */
using System;

namespace Bridezo.Google
{
    public class AuthTokenException : Exception
    {
        public AuthTokenException(string message): base(message) {}
    }

    public class FeedNotFoundException : Exception
    {
        public FeedNotFoundException(string message): base(message) { }
    }
}
