using System;
using CaldeDor.Repositories.DynamoDB.Configuration;

namespace CaldeDor.Repositories.DynamoDB.Tests
{
    /// <summary>
    /// The DynamoDB stand-in (dynalite, stubs/) at the endpoint that DYNAMODB_ENDPOINT names; test.sh sets it.
    /// </summary>
    internal static class StandIn
    {
        public static DynamoDbCredentials Credentials
        {
            get
            {
                var endpoint = Environment.GetEnvironmentVariable("DYNAMODB_ENDPOINT")
                    ?? throw new InvalidOperationException("Set DYNAMODB_ENDPOINT to the stand-in's address; test.sh does.");
                return new DynamoDbCredentials("test", "test", "us-east-1", endpoint);
            }
        }

        public static string NewTableName(string job)
        {
            return job + "-" + Guid.NewGuid().ToString("N");
        }
    }
}
