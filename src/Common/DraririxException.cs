using System;

namespace CaldeDor.Exceptions
{
    /// <summary>
    /// The application's own base exception type.
    /// </summary>
    public class DraririxException : Exception
    {
        public DraririxException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
