/*
 * An exception type for login failures that keeps the underlying cause.
 */
using System;

namespace SequoiaClientHost
{
    public class LoginException : Exception
    {
        public LoginException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
