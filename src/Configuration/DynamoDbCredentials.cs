/*
 * Adds an optional DynamoDB service endpoint to Amazon credentials; the key-based constructor
 * builds the credentials first and then reuses the same endpoint handling.
 */
using System;

using CaldeDor.Amazon;

namespace CaldeDor.Repositories.DynamoDB.Configuration
{
    public class DynamoDbCredentials : AmazonCredentials
    {
        public DynamoDbCredentials(string accessKeyId, string secretKeyId, string regionEndpoint, string dynamoDbEndpoint = null)
            : this(new AmazonCredentials(accessKeyId, secretKeyId, regionEndpoint), dynamoDbEndpoint)
        { }

        public DynamoDbCredentials(AmazonCredentials credentials, string dynamoDbEndpoint = null)
            : base(credentials)
        {
            // Blank or whitespace text means no custom endpoint; any other text must be an
            // absolute URI, or the Uri constructor throws UriFormatException.
            DynamoDbEndpoint = string.IsNullOrWhiteSpace(dynamoDbEndpoint) ? null : new Uri(dynamoDbEndpoint);
        }

        public Uri DynamoDbEndpoint { get; private set; }
    }
}
