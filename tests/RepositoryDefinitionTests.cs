/*
 * Tests DynamoDbRepositoryDefinition without a server. CreateDefinition is fed hand-built
 * TableDescription objects shaped like a DescribeTable result. GetRequiredAttributes is checked on
 * a definition built from RepositoryIndex values. Fields flattens an index so that one equality
 * assertion compares its name, key names and types, and ManagerTests reuses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using CaldeDor.Repositories.DynamoDB.RepositoryDefinition;
using Xunit;

namespace CaldeDor.Repositories.DynamoDB.Tests
{
    public class RepositoryDefinitionTests
    {
        /// <summary>
        /// Builds a key schema with the HASH element first and adds a RANGE element only when a
        /// range name is given.
        /// </summary>
        private static List<KeySchemaElement> Keys(string hash, string range = null)
        {
            var keys = new List<KeySchemaElement> { new KeySchemaElement(hash, KeyType.HASH) };
            if (range != null) keys.Add(new KeySchemaElement(range, KeyType.RANGE));
            return keys;
        }

        /// <summary>
        /// An index's name and keys, to compare with what was expected in one assertion.
        /// </summary>
        internal static object[] Fields(RepositoryIndex index)
        {
            // The order is name, hash name, hash type, range name, range type.
            return new object[] { index.IndexName, index.HashAttributeName, index.HashAttributeType, index.RangeAttributeName, index.RangeAttributeType };
        }

        [Fact]
        public void CreateDefinition_reads_the_primary_key_and_the_secondary_indexes()
        {
            var definition = DynamoDbRepositoryDefinition.CreateDefinition(new TableDescription
            {
                TableName = "things",
                KeySchema = Keys("id", "at"),
                AttributeDefinitions = new List<AttributeDefinition>
                {
                    new AttributeDefinition("id", ScalarAttributeType.S),
                    new AttributeDefinition("at", ScalarAttributeType.S),
                    new AttributeDefinition("kind", ScalarAttributeType.N),
                    new AttributeDefinition("owner", ScalarAttributeType.S),
                },
                LocalSecondaryIndexes = new List<LocalSecondaryIndexDescription> { new LocalSecondaryIndexDescription { IndexName = "byKind", KeySchema = Keys("id", "kind") } },
                GlobalSecondaryIndexes = new List<GlobalSecondaryIndexDescription> { new GlobalSecondaryIndexDescription { IndexName = "byOwner", KeySchema = Keys("owner") } },
            });

            Assert.Equal("things", definition.Name);
            // The table's own key has no index name, so the name reads as null.
            Assert.Null(definition.PrimaryIndex.IndexName);
            // Both flags are set because the key schema has a RANGE element.
            Assert.Equal(IndexType.Hash | IndexType.Range, definition.PrimaryIndex.IndexType);
            Assert.Equal("at", definition.PrimaryIndex.RangeAttributeName);
            // A key schema element carries only a name, so kind's type N has to come from the
            // table's AttributeDefinitions.
            Assert.Equal(new object[] { "byKind", "id", ScalarAttributeType.S, "kind", ScalarAttributeType.N }, Fields(definition.LocalIndexes.Single()));
            var global = definition.GlobalIndexes.Single();
            // The global key schema has no RANGE element, so only the Hash flag is set.
            Assert.Equal(IndexType.Hash, global.IndexType);
            Assert.Equal("owner", global.HashAttributeName);
        }

        [Fact]
        public void CreateDefinition_fails_for_a_key_without_an_attribute_definition()
        {
            // xUnit's Assert.Throws<Exception> passes only for exactly System.Exception, not for a
            // subtype.
            Assert.Throws<Exception>(() => DynamoDbRepositoryDefinition.CreateDefinition(new TableDescription
            {
                TableName = "things",
                KeySchema = Keys("id"),
                AttributeDefinitions = new List<AttributeDefinition>(),
            }));
        }

        [Fact]
        public void GetRequiredAttributes_lists_the_key_attributes_of_every_index_once()
        {
            // id appears in both the primary key and the local index, and at appears in both the
            // primary key and the global index. The three indexes name six key attributes, but
            // only four are distinct.
            var definition = new DynamoDbRepositoryDefinition("things",
                new RepositoryIndex("id", ScalarAttributeType.S, "at", ScalarAttributeType.S),
                new[] { new RepositoryIndex("byKind", "id", ScalarAttributeType.S, "kind", ScalarAttributeType.N) },
                new[] { new RepositoryIndex("byOwner", "owner", ScalarAttributeType.N, "at", ScalarAttributeType.S) });

            // ToDictionary also fails on a name listed twice.
            var attributes = definition.GetRequiredAttributes().ToDictionary(a => a.AttributeName, a => a.AttributeType);

            // Four distinct names, each with its type; owner is N, as the global index declares.
            Assert.Equal(new Dictionary<string, ScalarAttributeType> { { "id", ScalarAttributeType.S }, { "at", ScalarAttributeType.S }, { "kind", ScalarAttributeType.N }, { "owner", ScalarAttributeType.N } }, attributes);
        }
    }
}
