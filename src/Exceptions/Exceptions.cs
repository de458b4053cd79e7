/*
 * Exception types raised by the DynamoDB repository layer. Two accept an optional inner exception,
 * and the system key pair require an ArgumentException cause. Only DynamoDbRepositoryException
 * derives from DraririxException rather than directly from Exception.
 */
using System;

namespace CaldeDor.Repositories.DynamoDB.Exceptions
{
    public class DataPointRepositoryException : Exception
    {
        public DataPointRepositoryException(string message, Exception exception = null)
            : base(message, exception)
        {
        }
    }

    public class DynamoDbRepositoryException : CaldeDor.Exceptions.DraririxException
    {
        public DynamoDbRepositoryException(string message, Exception exception = null) : base(message, exception)
        {
        }
    }

    public class SystemKeyNotFoundException : Exception
    {
        public SystemKeyNotFoundException(string message, ArgumentException ae) : base(message, ae)
        {
        }
    }
    public class SystemKeyDuplicateException : Exception
    {
        public SystemKeyDuplicateException(String message, ArgumentException ae) : base(message, ae)
        {
        }
    }
}
