/*
 * Describes a table's shape as a primary RepositoryIndex plus optional local and global secondary
 * indexes, and converts between that shape and the DynamoDB model types. CreateDefinition reads a
 * TableDescription and pairs each key schema element with its attribute type.
 * GetRequiredAttributes goes the other way, producing the attribute definitions a CreateTable
 * request needs. Both directions rely on RepositoryIndex, whose IndexType flags decide which of
 * the hash and range parts exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;

namespace CaldeDor.Repositories.DynamoDB.RepositoryDefinition
{
    public class DynamoDbRepositoryDefinition
    {
        public DynamoDbRepositoryDefinition(string name, RepositoryIndex primaryIndex, IEnumerable<RepositoryIndex> localIndexes = null, IEnumerable<RepositoryIndex> globalIndexes = null)
        {
            Name = name;
            PrimaryIndex = primaryIndex;
            // Null collections become empty sequences, so callers can enumerate the secondary
            // indexes without null checks.
            LocalIndexes = localIndexes ?? Enumerable.Empty<RepositoryIndex>();
            GlobalIndexes = globalIndexes ?? Enumerable.Empty<RepositoryIndex>();
        }

        public string Name { get; private set; }
        public RepositoryIndex PrimaryIndex { get; private set; }
        public IEnumerable<RepositoryIndex> LocalIndexes { get; private set; }
        public IEnumerable<RepositoryIndex> GlobalIndexes { get; private set; }
        /// <summary>
        /// RepositoryIndex does not override equality, so Union only collapses the very same object
        /// listed twice; separate indexes with equal values all remain.
        /// </summary>
        public IEnumerable<RepositoryIndex> AllIndexes { get { return LocalIndexes.Union(GlobalIndexes).Union(new[] { PrimaryIndex }); } }

        public static DynamoDbRepositoryDefinition CreateDefinition(TableDescription tableDescription)
        {
            var keySchema = tableDescription.KeySchema;
            var attributes = tableDescription.AttributeDefinitions;
            // The primary index is given a null name, which is how it stays distinguishable from
            // the named secondary indexes.
            var primaryIndex = GetRepositoryIndex(null, keySchema, attributes);
            var glosParam = new List<RepositoryIndex>();
            //DynamoDB Indici Globali
            if (tableDescription.GlobalSecondaryIndexes != null)
                glosParam.AddRange(
                    tableDescription.GlobalSecondaryIndexes.Select( index => new RepositoryIndex(GetRepositoryIndex(index.IndexName, index.KeySchema, attributes))));

            var losParam = new List<RepositoryIndex>();
            //DynamoDB Indici locali
            if (tableDescription.LocalSecondaryIndexes != null)
                losParam.AddRange(
                    tableDescription.LocalSecondaryIndexes.Select( index => new RepositoryIndex(GetRepositoryIndex(index.IndexName, index.KeySchema, attributes))));
            
            // The constructor takes local indexes before global ones, the reverse of the order in
            // which they were read here.
            return new DynamoDbRepositoryDefinition(tableDescription.TableName, primaryIndex, losParam, glosParam);
        }

        public IEnumerable<AttributeDefinition> GetRequiredAttributes()
        {
            var globSIndexAttributes = GlobalIndexes.SelectMany(CreateAttributeDefinitions);
            var locSIndexAttributes = LocalIndexes.SelectMany(CreateAttributeDefinitions);
            var primaryIndexAttributes = CreateAttributeDefinitions(PrimaryIndex);
            // Every index creates its own AttributeDefinition objects, so an attribute shared by
            // several indexes is kept once by its name; CreateTable refuses a name given twice.
            return locSIndexAttributes.Union(globSIndexAttributes).Union(primaryIndexAttributes).GroupBy(a => a.AttributeName).Select(g => g.First()).ToList();
        }
        private static IEnumerable<AttributeDefinition> CreateAttributeDefinitions(RepositoryIndex fromIndex)
        {
            // A null index contributes nothing, which covers a definition built without a primary
            // index.
            if (fromIndex == null) return new AttributeDefinition[] { };
            var attributeDefinitions = new List<AttributeDefinition>();
            // Only parts flagged in IndexType are emitted, so an index with neither flag yields an
            // empty list.
            if ((fromIndex.IndexType & IndexType.Hash) == IndexType.Hash)
                attributeDefinitions.Add(new AttributeDefinition
                {
                    AttributeName = fromIndex.HashAttributeName,
                    AttributeType = fromIndex.HashAttributeType
                });
            if ((fromIndex.IndexType & IndexType.Range) == IndexType.Range)
                attributeDefinitions.Add(new AttributeDefinition
                {
                    AttributeName = fromIndex.RangeAttributeName,
                    AttributeType = fromIndex.RangeAttributeType
                });

            return attributeDefinitions;
        }
        private static RepositoryIndex GetRepositoryIndex(string indexName, List<KeySchemaElement> keySchema, List<AttributeDefinition> attributes)
        {
            AttributeDefinition hashAttributeDefinition = null;
            // The key schema is searched by key type rather than by position; a schema with no
            // HASH element leaves the hash part empty.
            var hashKey = keySchema.FirstOrDefault(e => e.KeyType == KeyType.HASH);
            if (hashKey != null)
            {
                hashAttributeDefinition = attributes.FirstOrDefault(a => a.AttributeName == hashKey.AttributeName);
                // A key whose attribute is missing from the table's AttributeDefinitions stops the
                // conversion, because without its type the index cannot be rebuilt.
                if (hashAttributeDefinition == null)
                    throw new Exception(
                        string.Format("Unable to get primary hash key attribute for the hash key \"{0}\"", hashKey));
            }

            AttributeDefinition rangeAttributeDefinition = null;
            var rangeKey = keySchema.FirstOrDefault(e => e.KeyType == KeyType.RANGE);
            if (rangeKey != null)
            {
                rangeAttributeDefinition = attributes.FirstOrDefault(a => a.AttributeName == rangeKey.AttributeName);
                if (rangeAttributeDefinition == null)
                    throw new Exception(
                        string.Format("Unable to get primary key range attribute for the range key \"{0}\"", rangeKey));
            }
            // Missing parts are passed as null, which the RepositoryIndex constructor treats as
            // absent and leaves out of IndexType.
            return new RepositoryIndex(
                indexName,
                hashKey == null ? null : hashKey.AttributeName,
                hashAttributeDefinition == null ? null : hashAttributeDefinition.AttributeType,
                rangeKey == null ? null : rangeKey.AttributeName,
                rangeAttributeDefinition == null ? null : rangeAttributeDefinition.AttributeType);
        }
    }
}
