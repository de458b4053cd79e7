/*
 * Runs an end-to-end demonstration of the DynamoDB repository against the endpoint given on the
 * command line or in DYNAMODB_ENDPOINT. A DynamoDbRepositoryManager creates the readings table
 * with a global index on sensor and takenAt. A raw SDK client polls until that table is active. A
 * ReadingRepository then stores, reads, conditionally updates, range-queries and deletes readings.
 * The table is deleted in a finally block, so it is removed even when a step throws.
 */
using System;
using System.Linq;
using System.Threading;
using Amazon.DynamoDBv2;
using CaldeDor.Amazon;
using CaldeDor.Repositories.DynamoDB;
using CaldeDor.Repositories.DynamoDB.Conditions;
using CaldeDor.Repositories.DynamoDB.Configuration;
using CaldeDor.Repositories.DynamoDB.RepositoryDefinition;

namespace Example
{
    /// <summary>
    /// One temperature reading of a sensor.
    /// </summary>
    public class Reading : DataPointEntity
    {
        /// <summary>
        /// Each property reads and writes a lower-case attribute of the entity, and these are the
        /// names that the bySensor index and the range query use.
        /// </summary>
        public string Sensor { get { return GetString("sensor"); } set { Set("sensor", value); } }
        public DateTime TakenAt { get { return GetDateTime("takenAt"); } set { Set("takenAt", value); } }
        /// <summary>
        /// Convert.ToInt64 accepts the long that stored whole numbers are read back as, which the
        /// repository tests expect.
        /// </summary>
        public long Celsius { get { return Convert.ToInt64(this["celsius"]); } set { Set("celsius", value); } }

        public override string ToString()
        {
            return string.Format("{0} {1:HH:mm} {2} C, visits {3}, peak {4}", Sensor, TakenAt, Celsius, this["visits"], this["peak"]);
        }
    }

    public class ReadingRepository : DynamoDbRepositoryBase<Reading>
    {
        public ReadingRepository(AmazonCredentials credentials, string repositoryName)
            : base(credentials, repositoryName)
        {
        }

        /// <summary>
        /// The repository runs this when it creates an entity; here it only prints the id.
        /// </summary>
        public override void OnCreate(Reading entity, Guid currentUserId)
        {
            Console.WriteLine("saving {0}", entity.ID);
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var endpoint = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("DYNAMODB_ENDPOINT");
            // A blank or missing endpoint ends with exit code 1 instead of an exception.
            if (string.IsNullOrWhiteSpace(endpoint))
            {
                Console.Error.WriteLine("usage: Example <DynamoDB endpoint>, or set DYNAMODB_ENDPOINT");
                Environment.ExitCode = 1;
                return;
            }
            var credentials = new DynamoDbCredentials("example", "example", "us-east-1", endpoint);
            var user = Guid.NewGuid();
            var day = new DateTime(2026, 12, 13);

            using (var manager = new DynamoDbRepositoryManager(credentials))
            {
                manager.Create(new DynamoDbRepositoryDefinition("readings",
                    new RepositoryIndex("id", ScalarAttributeType.S, null, null),
                    globalIndexes: new[] { new RepositoryIndex("bySensor", "sensor", ScalarAttributeType.S, "takenAt", ScalarAttributeType.S) }));
                try
                {
                    // DynamoDB makes a table in the background: wait until it is active.
                    using (var client = new AmazonDynamoDBClient("example", "example", new AmazonDynamoDBConfig { ServiceURL = endpoint }))
                        while (client.DescribeTable("readings").Table.TableStatus != TableStatus.ACTIVE) Thread.Sleep(100);

                    var repository = new ReadingRepository(credentials, "readings");
                    // Three readings of 18, 21 and 19 degrees, taken at hours 0, 6 and 12 of the
                    // day (6 * i for i = 0, 1, 2).
                    var readings = new[] { 18, 21, 19 }.Select((c, i) => new Reading { Sensor = "roof", TakenAt = day.AddHours(6 * i), Celsius = c }).ToList();
                    readings.ForEach(r => repository.Create(r, user));

                    var first = repository.GetByID(readings[0].ID);
                    Console.WriteLine("by id: {0}", first);
                    first["visits"] = 1;
                    // first was read back, so this updates it. The entity's 1 is added to the
                    // stored visits on each call, and peak is written only where the condition
                    // holds. On the second call 25 is not greater than 30, so peak stays 30.
                    repository.Create(first, user, new[] { "visits" }, new[] { new DdbAttribute("peak", new GreaterThanCondition(), 30) });
                    repository.Create(first, user, new[] { "visits" }, new[] { new DdbAttribute("peak", new GreaterThanCondition(), 25) });
                    Console.WriteLine("after two updates: {0}", repository.GetByID(first.ID));

                    // The end is exclusive, so the 00:00 and 06:00 readings print and the 12:00
                    // one does not.
                    foreach (var r in repository.GetRange("bySensor", "roof", day, day.AddHours(12)))
                        Console.WriteLine("range 00:00-12:00: {0}", r);

                    // Deletion only marks the item, and GetAll skips marked items, so the freshly
                    // made table reports two.
                    repository.DeleteByID(readings[2].ID, user);
                    Console.WriteLine("all after deleting one: {0}", repository.GetAll().Count);
                }
                finally
                {
                    manager.Delete("readings");
                }
            }
        }
    }
}
