/*
 * Stores entities of type T in one DynamoDB table described by a DynamoDbRepositoryDefinition,
 * converting between each entity's DataPoint coordinates and DynamoDB attribute maps. Reads go
 * through Scan or Query in a loop that follows LastEvaluatedKey to the last page. Every item is
 * converted with CreateEntityFromDbObject, and entities flagged as deleted are dropped. Writes all
 * end in CreateOrUpdate, which splits the entity's attributes into the primary key, plain PUT or
 * ADD updates, and separate condition-guarded updates, and sends each as an UpdateItemRequest
 * through PutItem. Deletion is soft: DeleteByID marks the entity and writes it back. Subclasses
 * supply OnCreate, which Create calls just before the first write.
 */
namespace CaldeDor.Repositories.DynamoDB
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using global::Amazon;
    using global::Amazon.DynamoDBv2;
    using global::Amazon.DynamoDBv2.Model;
    using CaldeDor.Amazon;
    using CaldeDor.Dataspace;
    using CaldeDor.Diagnostics;
    using CaldeDor.Extensions;
    using CaldeDor.Repositories.DynamoDB.Conditions;
    using CaldeDor.Repositories.DynamoDB.Exceptions;
    using CaldeDor.Repositories.DynamoDB.RepositoryDefinition;

    public abstract class DynamoDbRepositoryBase<T>: EntityRepositoryBase<T>
        where T: EntityBase, IDataPointEntity, new()
    {
        /// <summary>
        /// Shared by all instances of the same closed generic type; PutItem writes its errors here
        /// before rethrowing or swallowing them.
        /// </summary>
        private static readonly Log log = Log.GetLogger<DynamoDbRepositoryBase<T>>();
        
        /// <summary>
        /// GetByID queries the table with this exact name as its hash key attribute.
        /// </summary>
        private const string IdName = "id";
        /// <summary>
        /// DataPoint dimension names whose values Create keeps across the call to base.Create.
        /// </summary>
        private const string CreatedDate = "CREATEDDATE";
        private const string CreatedBy = "CREATEDBY";

        /// <summary>
        /// Runs once per closed generic type before first use. With InitializeCollections on, the
        /// AWS SDK gives response collections empty values instead of null, and the pagination
        /// loops depend on that when they call LastEvaluatedKey.Count() on the final page.
        /// </summary>
        static DynamoDbRepositoryBase()
        {
            AWSConfigs.InitializeCollections = true;
        }

        protected DynamoDbRepositoryBase(AmazonCredentials credentials, string repositoryName)
        {
            if (credentials == null)
            {
                throw new ArgumentNullException("credentials");
            }

            if (String.IsNullOrWhiteSpace(repositoryName))
            {
                throw new ArgumentNullException("repositoryName");
            }

            // Resolves the table definition by name and reuses this manager's client, so the
            // lookup and all later requests go through the same connection. A null result, whether
            // the table is missing or not visible to these credentials, raises
            // DataPointRepositoryException.
            var manager = new DynamoDbRepositoryManager(credentials);
            var repositoryDefinition = manager[repositoryName];

            if (repositoryDefinition == null)
            {
                throw new DataPointRepositoryException(String.Format("Repository '{0}' not found or you have insufficient rights", repositoryName));
            }

            this.RepositoryDefinition = repositoryDefinition;
            this.DynamoDbClient = manager.DynamoDbClient;
        }

        /// <summary>
        /// Takes an already resolved definition and client as given; unlike the other constructor
        /// it checks neither for null, so a null surfaces only on the first request.
        /// </summary>
        protected DynamoDbRepositoryBase(DynamoDbRepositoryDefinition repoDef, IAmazonDynamoDB dynamoDbClient)
        {
            this.RepositoryDefinition = repoDef;
            this.DynamoDbClient = dynamoDbClient;
        }

        /// <summary>
        /// Set only by the constructors; every request uses its Name as the table name.
        /// </summary>
        public DynamoDbRepositoryDefinition RepositoryDefinition { get; private set; }
        protected IAmazonDynamoDB DynamoDbClient { get; private set; }

        /// <summary>
        /// Criteria queries are not offered by this store; callers use GetAll, GetByID or GetRange.
        /// </summary>
        public override List<T> GetByCriteria(Criteria<T> criteria = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads the whole table with Scan, page by page; soft-deleted entities are filtered only
        /// after conversion, so they are still read.
        /// </summary>
        public override List<T> GetAll()
        {
            var scanRequest = new ScanRequest()
            {
                TableName = RepositoryDefinition.Name,
            };

            var result = new List<T>();
            ScanResponse response = null;

            //Pagination loop
            do
            {
                // The first request starts at the beginning; each later one resumes after the last
                // key the previous page returned.
                if (response != null)
                {
                    scanRequest.ExclusiveStartKey = response.LastEvaluatedKey;
                }

                //Scan
                response = DynamoDbClient.Scan(scanRequest);
                // A non-OK status ends the read with an exception, discarding pages already
                // collected.
                if (response.HttpStatusCode == System.Net.HttpStatusCode.OK)
                {
                    result.AddRange(response.Items.Select(CreateEntityFromDbObject).Where(x => !x.IsDeleted));
                }
                else
                {
                    var error = string.Format("Http status code {0}", response.HttpStatusCode);
                    throw new DynamoDbRepositoryException(error);
                }

            } while (response.LastEvaluatedKey.Count() != 0);

            return result;
        }

        /// <summary>
        /// An empty or whitespace name is rejected before the lookup, which compares index names
        /// ignoring case across all indexes of the definition.
        /// </summary>
        public virtual IEnumerable<T> GetRange<THash, TRange>(string indexName, THash hash, TRange from, TRange to)
        {
            if (String.IsNullOrWhiteSpace(indexName))
            {
                throw new ArgumentOutOfRangeException("indexName", "Parameter 'indexName' can't be null or whitespace");
            }

            var index = RepositoryDefinition.AllIndexes.FirstOrDefault(i => i.IndexName.Equals(indexName, StringComparison.InvariantCultureIgnoreCase));

            return GetRange(index, hash, from, to);
        }

        /// <summary>
        /// Hash-only query for indexes without a range key; the range type is fixed to Object, and
        /// the null bounds are never sent because useRange is false.
        /// </summary>
        public virtual IEnumerable<T> GetRange<THash>(RepositoryIndex index, THash hash)
        {
            return this.GetRangeInternal<THash, Object>(index, hash, null, null, false);
        }

        public virtual IEnumerable<T> GetRange<THash, TRange>(RepositoryIndex index, THash hash, TRange from, TRange to)
        {
            return this.GetRangeInternal(index, hash, from, to, true);
        }

        /// <summary>
        /// Builds the key conditions for one index query and pages through the results the same way
        /// GetAll does. The DateTime check is on the static type THash, so a DateTime passed as
        /// object is not turned into a timestamp.
        /// </summary>
        private IEnumerable<T> GetRangeInternal<THash, TRange>(RepositoryIndex index, THash hash, TRange from, TRange to, Boolean useRange)
        {
            //Datetime Timestamp conversion
            Object objHash;
            if (typeof(THash) == typeof(DateTime))
            {
                objHash = Convert.ToDateTime(hash).ToTimestamp();
            }
            else
            {
                objHash = hash;
            }

            Object fromValue;
            Object toValue;
            // Runs even for hash-only queries; with null bounds it just copies the nulls, which
            // are then ignored.
            AdjustDateRangeForBetween(from, to, out fromValue, out toValue);
            var keyConditions = new Dictionary<string, Condition>
            {
                {
                    index.HashAttributeName, new Condition
                    {
                        AttributeValueList = new List<AttributeValue> { objHash.CreateAttributeValue() },
                        ComparisonOperator = ComparisonOperator.EQ
                    }
                }
            };
            
            //Some indices doesn't have range key - ex: Client Index. We should not build condition for ranges. 
            if (useRange)
            {
                // BETWEEN includes both ends in DynamoDB, so for dates the upper bound here is the
                // one AdjustDateRangeForBetween has already moved back.
                keyConditions.Add(index.RangeAttributeName, new Condition
                {
                    AttributeValueList = new List<AttributeValue> { fromValue.CreateAttributeValue(), toValue.CreateAttributeValue() },
                    ComparisonOperator = ComparisonOperator.BETWEEN
                });
            }

            var queryRequest = new QueryRequest()
            {
                TableName = RepositoryDefinition.Name,
                IndexName = index.IndexName,
                KeyConditions = keyConditions,
            };

            List<T> result = new List<T>();
            QueryResponse response = null;
            //Pagination loop
            do
            {
                if (response != null)
                {
                    queryRequest.ExclusiveStartKey = response.LastEvaluatedKey;
                }

                //Query
                response = DynamoDbClient.Query(queryRequest);
                if (response.HttpStatusCode == System.Net.HttpStatusCode.OK)
                {
                    result.AddRange(response.Items.Select(CreateEntityFromDbObject).Where(x => !x.IsDeleted));
                }
                else
                {
                    var error = String.Format("Http status code {0}", response.HttpStatusCode);
                    throw new DynamoDbRepositoryException(error);
                }
            } while (response.LastEvaluatedKey.Count() != 0);

            return result;
        }

        /// <summary>
        /// Maps a stored attribute back to a plain value by checking N, S, NS and SS in that order
        /// and passing each string through DataHelper.RecognizeString. DynamoDB carries numbers as
        /// strings, so one recognizer serves both kinds. Binary, boolean, map and list values, and
        /// empty sets, come back as null.
        /// </summary>
        private static object GetObjectFromDbAttribute(AttributeValue value)
        {
            if (value.N != null)
            {
                return DataHelper.RecognizeString(value.N);
            }

            if (value.S != null)
            {
                return DataHelper.RecognizeString(value.S);
            }

            if (value.NS != null && value.NS.Count() != 0)
            {
                return value.NS.Select(DataHelper.RecognizeString).ToList();
            }

            if (value.SS != null && value.SS.Count() != 0)
            {
                return value.SS.Select(DataHelper.RecognizeString).ToList();
            }

            return null;
        }

        /// <summary>
        /// Queries the table's own key, with no IndexName, for IdName equal to the Guid text.
        /// Guid.Empty is rejected up front. A missing entity and a soft-deleted one both return
        /// null, so callers cannot tell them apart.
        /// </summary>
        public override T GetByID(Guid id)
        {
            if (id == Guid.Empty)
            {
                throw new ArgumentException(String.Format("Invalid id. Id: {0}", id));
            }

            var keyConditions = new Dictionary<string, Condition>();
            // Guid.ToString() gives the lower-case hyphenated form, so stored ids only match when
            // written in that same form.
            keyConditions.Add(IdName, new Condition
            {
                AttributeValueList = new List<AttributeValue> { new AttributeValue { S = id.ToString() } },
                ComparisonOperator = ComparisonOperator.EQ,
            });

            var queryRequest = new QueryRequest
            {
                TableName = RepositoryDefinition.Name,
                KeyConditions = keyConditions,
            };

            var response = DynamoDbClient.Query(queryRequest);
            if (response.HttpStatusCode == System.Net.HttpStatusCode.OK)
            {
                //Get first object there is should be only one (according second unique index.
                var result = response.Items.FirstOrDefault();
                if (result != null)
                {
                    var res = CreateEntityFromDbObject(result);

                    return res.IsDeleted ? default(T): res;
                }
            }
            else
            {
                var error = String.Format("Http status code {0}", response.HttpStatusCode);
                throw new DynamoDbRepositoryException(error);
            }

            return default(T);
        }

        /// <summary>
        /// Soft delete: the entity is loaded, marked through Delete() and written back, so the item
        /// stays in the table. Because GetByID hides deleted entities, deleting the same id a
        /// second time throws DynamoDbRepositoryException.
        /// </summary>
        public override void DeleteByID(Guid id, Guid currentUserId)
        {
            var entity = GetByID(id);

            if (entity == null)
            {
                string message = string.Format("Entity doesn't exists. ID: {0}", id);
                throw new DynamoDbRepositoryException(message);
            }

            entity.Delete();
            CreateOrUpdate(entity, currentUserId, null, null);
        }

        /// <summary>
        /// Plain creation with no incremental keys and no conditional attributes.
        /// </summary>
        public override void Create(T entity, Guid currentUserId)
        {
            this.Create(entity, currentUserId, null, null);
        }

        /// <summary>
        /// Order matters: CREATEDDATE and CREATEDBY are read before base.Create and restored
        /// afterwards when they were set. Then OnCreate runs, and only then is the item written. An
        /// entity that already carries its creator and date keeps them; one without keeps whatever
        /// base.Create left.
        /// </summary>
        public virtual void Create(T entity, Guid currentUserId, IEnumerable<String> keysForIncrementalUpdate, IEnumerable<DdbAttribute> attributeConditions)
        {
            var createdDate = entity.DataPoint[CreatedDate];
            var createdBy = entity.DataPoint[CreatedBy];

            //Create DB record. Overwrite changes from onCreate.
            base.Create(entity, currentUserId);

            if (createdDate != null)
            {
                entity.DataPoint[CreatedDate] = createdDate;
            }

            if (createdBy != null)
            {
                entity.DataPoint[CreatedBy] = createdBy;
            }

            //Persist changes
            OnCreate(entity, currentUserId);
            CreateOrUpdate(entity, currentUserId, keysForIncrementalUpdate, attributeConditions);
        }

        /// <summary>
        /// Writes the entity as an upsert: UpdateItem creates the item when the key is new and
        /// otherwise changes only the attributes it sends, leaving the rest in place. Attributes
        /// are sorted into three groups by name, ignoring case: primary key attributes form the
        /// Key, names in attributeConditions are held back for their own guarded requests, and the
        /// rest go as PUT, or as ADD when listed in keysForIncrementalUpdate.
        /// </summary>
        private void CreateOrUpdate(T entity, Guid currentUserId, IEnumerable<string> keysForIncrementalUpdate, IEnumerable<DdbAttribute> attributeConditions)
        {
            keysForIncrementalUpdate = keysForIncrementalUpdate ?? Enumerable.Empty<string>();
            // Case-insensitive, so "Counter" in the list matches a "COUNTER" attribute. For
            // example, listing "visits" with an entity value of 1 makes DynamoDB add 1 to the
            // stored number instead of replacing it.
            keysForIncrementalUpdate = keysForIncrementalUpdate.ToSet(StringComparer.OrdinalIgnoreCase);

            attributeConditions = attributeConditions ?? Enumerable.Empty<DdbAttribute>();

            // Runs the base update step before the attributes are read, so any change it makes to
            // the entity's DataPoint is part of this write.
            base.Update(entity, currentUserId);
            // Throws if two coordinates resolve to the same attribute name, such as two dimensions
            // that differ only in case and match the same required attribute.
            var attributes = CreateAttributeValues(entity);
            var conditionalAttributes = attributeConditions.ToArray();

            //Separate pk attribute and another don't modify it.
            var pkAttributes = RepositoryDefinition.PrimaryIndex.KeySchema.Select(entry => entry.AttributeName).ToSet(StringComparer.OrdinalIgnoreCase);
            // Conditional names are excluded from the main update even when the entity carries
            // them, so those attributes change only when their condition holds.
            var conditionalAttrNames = conditionalAttributes.Select(a => a.AttributeName).ToSet(StringComparer.OrdinalIgnoreCase);
            var excludedAttrs = pkAttributes.Concat(conditionalAttrNames).ToSet(StringComparer.OrdinalIgnoreCase);

            //Regular attributes that shouldn't be change!!!
            var key = attributes.Where(av => pkAttributes.Contains(av.Key)).ToDictionary(k => k.Key, val => val.Value);

            // Key attributes are left out of the updates because DynamoDB rejects changes to them.
            // If the entity lacks a key attribute, the Key is incomplete and the write fails in
            // PutItem.
            var valueAttributes = attributes
                .Where(attr => !excludedAttrs.Contains(attr.Key))
                .ToDictionary(attr => attr.Key, attr => new AttributeValueUpdate { Action = keysForIncrementalUpdate.Contains(attr.Key) ? AttributeAction.ADD : AttributeAction.PUT, Value = attr.Value });

            //Create/Update
            PutItem(new UpdateItemRequest
            {
                TableName = RepositoryDefinition.Name,
                Key = key,
                AttributeUpdates = valueAttributes,
            });

            //Conditional update. Special attributes that require conditions (ex. Receiver Counters).
            //Should be after regular update to preserve data integrity
            foreach (var attr in conditionalAttributes)
            {
                // Sends one request per conditional attribute, each with its own expressions and
                // placeholder maps, after the main update has created the item. A failed condition
                // is logged and swallowed in PutItem, so the remaining conditions still run and
                // the caller gets no error.
                PutItem(new UpdateItemRequest
                {
                    TableName = RepositoryDefinition.Name,
                    Key = key,
                    UpdateExpression = attr.GetUpdateExpression(),
                    ConditionExpression = attr.GetConditionExpression(),

                    ExpressionAttributeNames = new Dictionary<string, string> 
                    {
                        {attr.AttributeNamePlaceholder, attr.AttributeName}
                    },

                    ExpressionAttributeValues = new Dictionary<string, AttributeValue> 
                    {
                        {attr.AttributeValuePlaceholder, attr.AttributeValue}
                    },
                });
            }
        }

        /// <summary>
        /// Sends one UpdateItemRequest and logs any failure. The exception for a non-OK status is
        /// raised inside the try, so the general handler below catches it and wraps it again.
        /// Callers then receive "Unable to save item" around the exception built here, and the
        /// request and response sit in the Data of the innermost one.
        /// </summary>
        private void PutItem(UpdateItemRequest request)
        {
            try
            {
                var response = this.DynamoDbClient.UpdateItem(request);

                if (response.HttpStatusCode != System.Net.HttpStatusCode.OK)
                {
                    var error = string.Format("Http status code {0}", response.HttpStatusCode);
                    var apex = new DynamoDbRepositoryException(error) { Data = {{"Request", request}, {"Response", response}} };
                    var ex = new DynamoDbRepositoryException("Unable to save item", apex);
                    log.Error(ex);

                    throw ex;
                }
            }
            catch (ConditionalCheckFailedException ex)
            {
                //This issue can arise when couple of threads try to advance state at the same time.
                //Client should call Read and Initialize methods and try again
                log.Error(ex);
            }
            catch (Exception ex)
            {
                var apex = new DynamoDbRepositoryException("Unable to save item", ex);
                log.Error(apex);
                throw apex;
            }
        }

        /// <summary>
        /// Rebuilds an entity from one item: every attribute becomes a DataPoint coordinate under
        /// its stored name, then a fresh T is initialized from it. Attributes of unsupported types
        /// are stored as null, not skipped.
        /// </summary>
        private static T CreateEntityFromDbObject(Dictionary<string, AttributeValue> data)
        {
            var obj = new DataPoint();
            foreach (var pair in data)
            {
                obj[pair.Key] = GetObjectFromDbAttribute(pair.Value);
            }

            T entity = new T();
            entity.Initialize(obj);
            return entity;        
        }

        /// <summary>
        /// Both bounds count as dates only when fromDate is a DateTime; toDate is then cast too, so
        /// a DateTime from with a non-DateTime to throws InvalidCastException. Ten ticks are one
        /// microsecond, so a to of midnight becomes 23:59:59.999999. Unless ToTimestamp rounds that
        /// back up, an item stamped exactly at midnight falls outside the inclusive BETWEEN. A null
        /// from, or any non-date value, is copied unchanged.
        /// </summary>
        public static void AdjustDateRangeForBetween(object fromDate, object toDate, out object fromValue, out object toValue)
        {
            if (fromDate is DateTime)
            {
                fromValue = ((DateTime)fromDate).ToTimestamp();
                toValue = ((DateTime)toDate).AddTicks(-10).ToTimestamp();
            }
            else
            {
                fromValue = fromDate;
                toValue = toDate;
            }
        }

        private Dictionary<String, AttributeValue> CreateAttributeValues(T entity)
        {
            // Each coordinate becomes one attribute, named by ResolveDimensionToAttributeName and
            // valued by CreateAttributeValue.
            return entity.DataPoint.Coordinates.ToDictionary(ResolveDimensionToAttributeName, ResolveDimensionToAttributeValue);
        }

        //Memo: Code duplication. 
        private String ResolveDimensionToAttributeName(Coordinate k)
        {
            var keys = RepositoryDefinition.GetRequiredAttributes();
            var keyAttribute = keys.FirstOrDefault(f => String.Equals(f.AttributeName, k.Dimension, StringComparison.InvariantCultureIgnoreCase));

            return keyAttribute != null ? keyAttribute.AttributeName : k.Dimension;
        }

        private static AttributeValue ResolveDimensionToAttributeValue(Coordinate v)
        {
            return v.Value.CreateAttributeValue();
        }
        
        /// <summary>
        /// Subclass hook that Create calls after restoring the creation fields and before anything
        /// is written, so changes made here are saved in the same update.
        /// </summary>
        public abstract void OnCreate(T entity, Guid currentUserId);
    }
}
