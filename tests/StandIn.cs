using System;
using System.Threading;
using Amazon.DynamoDBv2;
using CaldeDor.Repositories.DynamoDB.Configuration;
using Xunit;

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

    /// <summary>
    /// The manager on the stand-in, which makes a table in the background as DynamoDB does.
    /// </summary>
    internal class StandInManager : DynamoDbRepositoryManager
    {
        public StandInManager() : base(StandIn.Credentials)
        {
        }

        public void WaitUntilActive(string name)
        {
            Assert.True(SpinWait.SpinUntil(() => DynamoDbClient.DescribeTable(name).Table.TableStatus == TableStatus.ACTIVE, TimeSpan.FromSeconds(5)));
        }
    }
}
