/*
 * Holds one index's optional hash and range keys, each a name with a scalar type, and records
 * which of them are present as IndexType flags. The flags are set only in the five-argument
 * constructor, which the other constructors chain to. KeySchema reads the flags back to build
 * DynamoDB key schema elements, hash first and then range.
 */
using System.Collections.Generic;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;

namespace CaldeDor.Repositories.DynamoDB.RepositoryDefinition
{
    public class RepositoryIndex
    {
        readonly string indexName, _hashAttributeName, _rangeAttributeName;
        readonly ScalarAttributeType _hashAttributeType, _rangeAttributeType;
        /// <summary>
        /// Starts as Unspecified (0) and gains the Hash and Range bits in the constructor; all
        /// fields are readonly, so an index never changes after construction.
        /// </summary>
        readonly IndexType _indexType;

        /// <summary>
        /// Copies every value through the main constructor, which recomputes the flags; they come
        /// out the same.
        /// </summary>
        public RepositoryIndex(RepositoryIndex index)
            : this(index.IndexName, index.HashAttributeName, index.HashAttributeType, index.RangeAttributeName, index.RangeAttributeType)
        {
        }
        public RepositoryIndex(string hashAttributeName, ScalarAttributeType hashAttributeType, string rangeAttributeName, ScalarAttributeType rangeAttributeType)
            : this(null, hashAttributeName, hashAttributeType, rangeAttributeName, rangeAttributeType)
        {
        }
        public RepositoryIndex(string indexName, string hashAttributeName, ScalarAttributeType hashAttributeType, string rangeAttributeName, ScalarAttributeType rangeAttributeType)
        {
            // A blank or whitespace name is stored as null, so it reads back the same as an
            // omitted name.
            this.indexName = string.IsNullOrWhiteSpace(indexName) ? null : indexName;
            // A part is kept only when both its name and its type are given. For example, hash
            // ("ID", S) with range ("", N) gives IndexType Hash only and a KeySchema with one HASH
            // element.
            if (!string.IsNullOrWhiteSpace(hashAttributeName) && hashAttributeType != null)
            {
                _hashAttributeName = hashAttributeName;
                _hashAttributeType = hashAttributeType;
                _indexType |= RepositoryDefinition.IndexType.Hash;
            }
            if (!string.IsNullOrWhiteSpace(rangeAttributeName) && rangeAttributeType != null)
            {
                _rangeAttributeName = rangeAttributeName;
                _rangeAttributeType = rangeAttributeType;
                _indexType |= RepositoryDefinition.IndexType.Range;
            }
        }
        
        public IndexType IndexType { get { return _indexType; } }
        public string IndexName { get { return indexName; } }
        public string HashAttributeName { get { return _hashAttributeName; } }
        public ScalarAttributeType HashAttributeType { get { return _hashAttributeType; } }
        public string RangeAttributeName { get { return _rangeAttributeName; } }
        public ScalarAttributeType RangeAttributeType { get { return _rangeAttributeType; } }
        /// <summary>
        /// Built anew on every read, so callers get fresh KeySchemaElement objects each time.
        /// </summary>
        public IEnumerable<KeySchemaElement> KeySchema { get { return GetKeySchema(this); } }

        protected static IEnumerable<KeySchemaElement> GetKeySchema(RepositoryIndex forIndex)
        {
            // A null index yields an empty schema instead of throwing.
            if (forIndex == null) return new KeySchemaElement[] { };
            var keySchema = new List<KeySchemaElement>();
            if ((forIndex.IndexType & RepositoryDefinition.IndexType.Hash) == RepositoryDefinition.IndexType.Hash)
                keySchema.Add(new KeySchemaElement
                {
                    AttributeName = forIndex.HashAttributeName,
                    KeyType = KeyType.HASH
                });
            if ((forIndex.IndexType & RepositoryDefinition.IndexType.Range) == RepositoryDefinition.IndexType.Range)
                keySchema.Add(new KeySchemaElement
                {
                    AttributeName = forIndex.RangeAttributeName,
                    KeyType = KeyType.RANGE
                });

            return keySchema;
        }
    }
}
