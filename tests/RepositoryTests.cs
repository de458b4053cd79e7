/*
 * Tests DynamoDbRepositoryBase end to end through a ReadingRepository on one shared table. It
 * covers creates and updates with their audit fields, incremental keys, conditional attributes,
 * range queries on the global index, soft deletion and refused input. The ReadingTable fixture
 * makes the table once for the class and deletes it afterwards. Each test writes readings under
 * its own sensor value, so its queries see only its own rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using CaldeDor.Amazon;
using CaldeDor.Repositories.DynamoDB.Conditions;
using CaldeDor.Repositories.DynamoDB.Exceptions;
using CaldeDor.Repositories.DynamoDB.RepositoryDefinition;
using Xunit;

namespace CaldeDor.Repositories.DynamoDB.Tests
{
    /// <summary>
    /// Declares no properties, so the tests set and read every attribute through the indexer.
    /// </summary>
    public class Reading : DataPointEntity
    {
    }

    public class ReadingRepository : DynamoDbRepositoryBase<Reading>
    {
        public ReadingRepository(AmazonCredentials credentials, string repositoryName) : base(credentials, repositoryName)
        {
        }

        /// <summary>
        /// Counts OnCreate calls. xUnit builds a new test class, and so a new repository, for each
        /// test, so the count starts at zero each time.
        /// </summary>
        public int Creates { get; private set; }
        /// <summary>
        /// Exposes the protected client so a test can read a raw item that the repository's reads
        /// would skip.
        /// </summary>
        public IAmazonDynamoDB Client { get { return DynamoDbClient; } }

        public override void OnCreate(Reading entity, Guid currentUserId)
        {
            Creates++;
        }
    }

    /// <summary>
    /// A table keyed by id with the global index bySensor (sensor, takenAt), made once for the tests below.
    /// </summary>
    public sealed class ReadingTable : IDisposable
    {
        public readonly string Name = StandIn.NewTableName("readings");
        private readonly StandInManager manager = new StandInManager();

        public ReadingTable()
        {
            manager.Create(new DynamoDbRepositoryDefinition(Name, new RepositoryIndex("id", ScalarAttributeType.S, null, null),
                globalIndexes: new[] { new RepositoryIndex("bySensor", "sensor", ScalarAttributeType.S, "takenAt", ScalarAttributeType.S) }));
            // Waits so that no test writes before the table and its index are active.
            manager.WaitUntilActive(Name);
        }

        public void Dispose()
        {
            // Deletes the table while the manager is still usable, then disposes the manager.
            manager.Delete(Name);
            manager.Dispose();
        }
    }

    public class RepositoryTests : IClassFixture<ReadingTable>
    {
        private static readonly DateTime Day = new DateTime(2026, 12, 13);
        private readonly Guid user = Guid.NewGuid();
        private readonly ReadingRepository repository;

        public RepositoryTests(ReadingTable table)
        {
            repository = new ReadingRepository(StandIn.Credentials, table.Name);
        }

        private Reading Save(string sensor, int hour = 0)
        {
            var reading = new Reading { ["sensor"] = sensor, ["takenAt"] = Day.AddHours(hour) };
            repository.Create(reading, user);
            return reading;
        }

        [Fact]
        public void Create_stores_the_fields_and_the_system_fields_and_runs_OnCreate()
        {
            var reading = new Reading { ["sensor"] = "create", ["celsius"] = 18 };

            repository.Create(reading, user);

            Assert.Equal(1, repository.Creates);
            var stored = repository.GetByID(reading.ID);
            Assert.Equal("create", stored["sensor"]);
            // A stored whole number reads back as a long, hence 18L.
            Assert.Equal(18L, stored["celsius"]);
            Assert.Equal(reading.CreatedDate, stored.CreatedDate);
            Assert.Equal(reading.LastSavedDate, stored.LastSavedDate);
            // A first save sets both the creator and the last saver to the same user.
            Assert.Equal(new[] { user, user }, new[] { stored.CreatedBy, stored.LastSavedBy });
        }

        [Fact]
        public void Create_on_a_read_back_entity_updates_it_keeps_its_created_fields_and_adds_incremental_keys()
        {
            var reading = new Reading { ["sensor"] = "update", ["celsius"] = 18, ["visits"] = 1 };
            repository.Create(reading, user);
            var stored = repository.GetByID(reading.ID);
            stored["celsius"] = 20;
            stored["visits"] = 2;
            var other = Guid.NewGuid();

            // The entity was read back, so Create updates it. "VISITS" still matches the visits
            // attribute because key names match ignoring case.
            repository.Create(stored, other, new[] { "VISITS" }, null);

            var updated = repository.GetByID(reading.ID);
            Assert.Equal(20L, updated["celsius"]);
            // An incremental key adds the entity's value to the stored one, so 1 + 2 = 3; celsius
            // is simply replaced by 20.
            Assert.Equal(3L, updated["visits"]);
            Assert.Equal(reading.CreatedDate, updated.CreatedDate);
            // CreatedBy keeps the first user; only LastSavedBy takes the new one.
            Assert.Equal(new[] { user, other }, new[] { updated.CreatedBy, updated.LastSavedBy });
            Assert.True(updated.LastSavedDate > reading.LastSavedDate);
        }

        [Fact]
        public void Conditions_keep_the_largest_the_smallest_and_the_first_value_and_a_failed_one_does_not_stop_the_rest()
        {
            var reading = Save("conditions");
            Func<int, string, DdbAttribute[]> conditions = (value, first) => new[]
            {
                new DdbAttribute("peak", new GreaterThanCondition(), value),
                new DdbAttribute("low", new LessThanCondition(), value),
                new DdbAttribute("first", new IsNullCondition(), first),
            };

            // peak takes 5, then 8, and then 3 fails the greater-than test. low takes 5, then 8
            // fails and 3 is kept. first is set only while it is absent, so it stays "a".
            repository.Create(reading, user, null, conditions(5, "a"));
            repository.Create(reading, user, null, conditions(8, "b"));
            repository.Create(reading, user, null, conditions(3, "c"));

            var stored = repository.GetByID(reading.ID);
            // In the third call peak fails but low is still written, so a failed condition does
            // not block the rest.
            Assert.Equal(new object[] { 8L, 3L, "a" }, new[] { stored["peak"], stored["low"], stored["first"] });
        }

        [Fact]
        public void GetRange_takes_a_half_open_DateTime_range_by_index_name_or_index_and_a_hash_alone()
        {
            var ids = new[] { 0, 6, 12 }.Select(hour => Save("range", hour).ID).ToArray();
            // Same hour under another sensor; its hash value keeps it out of every query below.
            Save("other", 6);
            var index = repository.RepositoryDefinition.GlobalIndexes.Single();

            // Index names match ignoring case. The end is exclusive, so [0h, 12h) returns hours 0
            // and 6.
            Assert.Equal(new[] { ids[0], ids[1] }, repository.GetRange("BYSENSOR", "range", Day, Day.AddHours(12)).Select(r => r.ID));
            // Given the index object itself, [6h, 13h) returns hours 6 and 12.
            Assert.Equal(new[] { ids[1], ids[2] }, repository.GetRange(index, "range", Day.AddHours(6), Day.AddHours(13)).Select(r => r.ID));
            // Without bounds, every reading under the hash value comes back, in takenAt order.
            Assert.Equal(ids, repository.GetRange(index, "range").Select(r => r.ID));
        }

        [Fact]
        public void DeleteByID_marks_the_record_deleted_and_reads_skip_it()
        {
            var kept = Save("delete", 1);
            var deleted = Save("delete", 2);

            repository.DeleteByID(deleted.ID, user);

            Assert.Null(repository.GetByID(deleted.ID));
            var all = repository.GetAll().Select(r => r.ID).ToList();
            Assert.Contains(kept.ID, all);
            Assert.DoesNotContain(deleted.ID, all);
            Assert.Equal(new[] { kept.ID }, repository.GetRange("bySensor", "delete", Day, Day.AddDays(1)).Select(r => r.ID));
            // The raw item still exists with isDeleted set, so deletion only marks it.
            var item = repository.Client.GetItem(repository.RepositoryDefinition.Name,
                new Dictionary<string, AttributeValue> { { "id", new AttributeValue(deleted.ID.ToString()) } }).Item;
            Assert.Equal("True", item["isDeleted"].S);
            // Deleting a record that is already marked fails, just as deleting an unknown id does.
            Assert.Throws<DynamoDbRepositoryException>(() => repository.DeleteByID(deleted.ID, user));
        }

        [Fact]
        public void Unknown_and_empty_ids_and_empty_fields_are_refused()
        {
            Assert.Null(repository.GetByID(Guid.NewGuid()));
            // Guid.Empty is refused as an argument, while an unknown id gives null.
            Assert.Throws<ArgumentException>(() => repository.GetByID(Guid.Empty));
            Assert.Throws<DynamoDbRepositoryException>(() => repository.DeleteByID(Guid.NewGuid(), user));

            var empty = new Reading { ["sensor"] = "" };
            // An empty string attribute cannot be stored, and the failed Create leaves no record
            // behind.
            Assert.Throws<DynamoDbRepositoryException>(() => repository.Create(empty, user));
            Assert.Null(repository.GetByID(empty.ID));
        }
    }
}
