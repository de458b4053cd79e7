/*
 * Runs DynamoDbRepositoryManager against a live endpoint. Each test creates a table under a unique
 * name and waits for it to become active. It then checks what the manager's indexer reads back and
 * deletes the table.
 */
using System;
using System.Linq;
using System.Threading;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using CaldeDor.Repositories.DynamoDB.RepositoryDefinition;
using Xunit;

namespace CaldeDor.Repositories.DynamoDB.Tests
{
    public class ManagerTests
    {
        [Fact]
        public void Create_makes_a_table_with_a_hash_key_alone()
        {
            // A fresh GUID in the name keeps parallel or repeated runs from sharing a table.
            var name = StandIn.NewTableName("create");
            using (var manager = new StandInManager())
            {
                manager.Create(new DynamoDbRepositoryDefinition(name, new RepositoryIndex("id", ScalarAttributeType.S, null, null)));
                // Reads wait until the table reports ACTIVE, because creation finishes in the
                // background.
                manager.WaitUntilActive(name);

                var table = manager[name];
                Assert.Equal("id", table.PrimaryIndex.HashAttributeName);
                // With no range key, the primary index has the Hash flag alone.
                Assert.Equal(IndexType.Hash, table.PrimaryIndex.IndexType);
                Assert.Empty(table.LocalIndexes);
                Assert.Empty(table.GlobalIndexes);
                manager.Delete(name);
            }
        }

        [Fact]
        public void Describe_reads_back_the_keys_of_the_local_and_global_indexes()
        {
            var name = StandIn.NewTableName("describe");
            using (var manager = new StandInManager())
            {
                // The local index must share the table's hash key, id. The global index has its
                // own hash key, owner, and reuses at as its range key.
                manager.Create(new DynamoDbRepositoryDefinition(name,
                    new RepositoryIndex("id", ScalarAttributeType.S, "at", ScalarAttributeType.S),
                    new[] { new RepositoryIndex("byKind", "id", ScalarAttributeType.S, "kind", ScalarAttributeType.N) },
                    new[] { new RepositoryIndex("byOwner", "owner", ScalarAttributeType.S, "at", ScalarAttributeType.S) }));
                manager.WaitUntilActive(name);

                var table = manager[name];
                Assert.Equal(name, table.Name);
                // The key schema lists the hash key first, then the range key.
                Assert.Equal(new[] { "id", "at" }, table.PrimaryIndex.KeySchema.Select(k => k.AttributeName));
                // Attribute types come back too, such as N for kind.
                Assert.Equal(new object[] { "byKind", "id", ScalarAttributeType.S, "kind", ScalarAttributeType.N },
                    RepositoryDefinitionTests.Fields(table.LocalIndexes.Single()));
                Assert.Equal(new object[] { "byOwner", "owner", ScalarAttributeType.S, "at", ScalarAttributeType.S },
                    RepositoryDefinitionTests.Fields(table.GlobalIndexes.Single()));
                manager.Delete(name);
            }
        }

        [Fact]
        public void Delete_removes_the_table()
        {
            var name = StandIn.NewTableName("delete");
            using (var manager = new StandInManager())
            {
                manager.Create(new DynamoDbRepositoryDefinition(name, new RepositoryIndex("id", ScalarAttributeType.S, null, null)));
                manager.WaitUntilActive(name);

                manager.Delete(name);

                // DynamoDB, like the stand-in, drops the table in the background.
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    try { return manager[name] == null; }
                    catch (ResourceNotFoundException) { return true; }
                }, TimeSpan.FromSeconds(5)));
            }
        }
    }
}
