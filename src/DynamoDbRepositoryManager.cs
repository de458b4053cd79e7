/*
 * Creates, describes and deletes DynamoDB tables through one AmazonDynamoDBClient, which the
 * manager builds from the supplied credentials and owns until Dispose. Create turns a
 * DynamoDbRepositoryDefinition into a CreateTableRequest. The indexer goes the other way: it
 * describes an existing table and rebuilds a definition from it. All calls are synchronous and
 * check the HTTP status of the response.
 */
using System;
using System.Linq;
using Amazon;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using CaldeDor.Amazon;
using CaldeDor.Repositories.DynamoDB.Configuration;
using CaldeDor.Repositories.DynamoDB.RepositoryDefinition;

namespace CaldeDor.Repositories.DynamoDB
{
    public class DynamoDbRepositoryManager : IDisposable
    {
        /// <summary>
        /// Built once in the constructor and shared by every operation; Dispose releases it, so the
        /// manager must not be used afterwards.
        /// </summary>
        private readonly AmazonDynamoDBClient instance;

        static DynamoDbRepositoryManager()
        {
            // Set process-wide before any client from this class exists, so SDK model collection
            // properties start as empty lists rather than null.
            AWSConfigs.InitializeCollections = true;
        }
        /// <summary>
        /// Credentials that are already DynamoDbCredentials are used as they are; any other
        /// AmazonCredentials are wrapped first, and both paths reach the constructor below.
        /// </summary>
        public DynamoDbRepositoryManager(AmazonCredentials creds)
            : this(creds as DynamoDbCredentials ?? new DynamoDbCredentials(creds))
        {
        }
        public DynamoDbRepositoryManager(DynamoDbCredentials credentials)
        {
            AmazonDynamoDBConfig cfg = new AmazonDynamoDBConfig { RegionEndpoint = credentials.RegionEndpoint };
            // When an explicit endpoint is given, its absolute URI becomes the client's service
            // URL, so requests go to that URL.
            if (credentials.DynamoDbEndpoint != null) cfg.ServiceURL = credentials.DynamoDbEndpoint.AbsoluteUri;
            instance = new AmazonDynamoDBClient(credentials.AwsAccessKeyId, credentials.SecretKeyId, cfg);
        }
        protected internal AmazonDynamoDBClient DynamoDbClient { get { return instance; } }
        /// <summary>
        /// Each read issues a DescribeTable call and nothing is cached, so every access costs a
        /// round trip and SDK failures propagate to the caller.
        /// </summary>
        public DynamoDbRepositoryDefinition this[string name]
        {
            get { return GetRepositoryDefinition(name); }
        }

        public void Create(DynamoDbRepositoryDefinition repositoryDefinition)
        {
            var keySchema = repositoryDefinition.PrimaryIndex.KeySchema.ToList();

            // Secondary indexes carry a name, a key schema and all attributes; the table is billed
            // on demand, so no throughput is set.
            var localIndexes =
                repositoryDefinition.LocalIndexes.Select(i => new LocalSecondaryIndex
                {
                    IndexName = i.IndexName,
                    KeySchema = i.KeySchema.ToList(),
                    Projection = new Projection { ProjectionType = ProjectionType.ALL },
                }).ToList();

            var globalIndexes =
                repositoryDefinition.GlobalIndexes.Select(i => new GlobalSecondaryIndex
                {
                    IndexName = i.IndexName,
                    KeySchema = i.KeySchema.ToList(),
                    Projection = new Projection { ProjectionType = ProjectionType.ALL },
                }).ToList();

            // Attribute definitions are gathered from every index, not only the primary one,
            // because each key attribute used by any index must be defined in the request.
            var request = new CreateTableRequest
            {
                AttributeDefinitions = repositoryDefinition.GetRequiredAttributes().ToList(),
                KeySchema = keySchema,
                LocalSecondaryIndexes = localIndexes,
                GlobalSecondaryIndexes = globalIndexes,
                TableName = repositoryDefinition.Name,
                BillingMode = BillingMode.PAY_PER_REQUEST
            };
            CreateTableResponse res;
            // Any failure, including the non-OK status check inside the try, leaves through the
            // catch, so callers always see an Exception whose inner exception holds the cause.
            try
            {
                res = instance.CreateTable(request);
                if (res.HttpStatusCode != System.Net.HttpStatusCode.OK)
                    throw new Exception("Unable to create repository");
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create repository", ex);
            }
        }
        public void Delete(string name)
        {
            // Unlike Create, exceptions thrown by the SDK call leave unwrapped; only a non-OK
            // status becomes the generic exception.
            var response = instance.DeleteTable(new DeleteTableRequest { TableName = name });
            if (response.HttpStatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception("Unable to delete repository");
        }
        private DynamoDbRepositoryDefinition GetRepositoryDefinition(string tableName)
        {
            var response = instance.DescribeTable(new DescribeTableRequest { TableName = tableName });

            if (response.HttpStatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception("Unable to read table structure");
            // The definition is rebuilt from the described table, so each call returns new index
            // objects.
            return DynamoDbRepositoryDefinition.CreateDefinition(response.Table);
        }

        public void Dispose()
        {
            // Disposing the client also ends the DynamoDbClient exposed to derived classes, since
            // both refer to the same instance.
            this.instance.Dispose();
        }
    }
}
