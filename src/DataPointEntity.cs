/*
 * Exposes entity fields such as ID, dates, authors and a soft-delete flag as typed views over one
 * DataPoint the entity owns, keyed by the field name constants. Getters read through the typed
 * helpers and setters write through Set. The indexer gives untyped access to the same values, so
 * both routes see the same state.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CaldeDor.Dataspace;

namespace CaldeDor.Repositories.DynamoDB
{
    [SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
    [ExcludeFromCodeCoverage]
    public abstract class DataPointEntity : EntityBase, IDataPointEntity
    {
        private readonly DataPoint dataPoint = new DataPoint();

        public const string IdFieldName = "id";
        public const string IsDeletedFieldName = "isDeleted";
        public const string CreatedDateFieldName = "createdDate";
        public const string LastSavedDateFieldName = "lastSavedDate";
        public const string CreatedByFieldName = "createdBy";
        public const string LastSavedByFieldName = "lastSavedBy";

        public DataPointEntity()
        { }

        /// <summary>
        /// Copies each coordinate of the given DataPoint into the entity's own DataPoint; the given
        /// instance is not kept.
        /// </summary>
        public DataPointEntity(DataPoint entity)
        {
            Initialize(entity);
        }

        public object this[string dim]
        {
            get { return DataPoint[dim]; }
            set { DataPoint[dim] = value; }
        }

        public DataPoint DataPoint
        {
            get { return dataPoint; }
        }

        public override Guid ID
        {
            get { return GetGuid(IdFieldName); }
            set { Set(IdFieldName, value); }
        }

        public override DateTime CreatedDate
        {
            get { return GetDateTime(CreatedDateFieldName); }
            protected set { Set(CreatedDateFieldName, value); }
        }

        public override DateTime LastSavedDate
        {
            get { return GetDateTime(LastSavedDateFieldName); }
            protected set { Set(LastSavedDateFieldName, value); }
        }

        public override Guid CreatedBy
        {
            get { return GetGuid(CreatedByFieldName); }
            protected set { Set(CreatedByFieldName, value); }
        }

        public override Guid LastSavedBy
        {
            get { return GetGuid(LastSavedByFieldName); }
            protected set { Set(LastSavedByFieldName, value); }
        }

        public bool IsDeleted
        {
            get { return GetBool(IsDeletedFieldName); }
        }

        /// <summary>
        /// Soft delete: this only sets the flag, which IsDeleted then reads back as true.
        /// </summary>
        public void Delete()
        {
            Set(IsDeletedFieldName, true);
        }

        public void Initialize(DataPoint dp)
        {
            // Dimensions that are not in dp are left untouched.
            foreach (Coordinate c in dp.Coordinates)
            {
                DataPoint[c.Dimension] = c.Value;
            }
        }

        protected string GetString(string fieldName)
        {
            return Convert.ToString(DataPoint[fieldName]);
        }

        /// <summary>
        /// Convert.ToBoolean turns null into false, so an unset flag reads as not deleted; it also
        /// accepts the text True or False.
        /// </summary>
        protected bool GetBool(string fieldName)
        {
            return Convert.ToBoolean(DataPoint[fieldName]);
        }

        /// <summary>
        /// This is an unboxing cast, so the stored object must be a Guid itself; a Guid kept as
        /// text throws InvalidCastException.
        /// </summary>
        protected Guid GetGuid(string fieldName)
        {
            return (Guid)DataPoint[fieldName];
        }

        protected DateTime GetDateTime(string fieldName)
        {
            return (DateTime)DataPoint[fieldName];
        }

        protected void Set(string fieldName, object value)
        {
            DataPoint[fieldName] = value;
        }
    }
}
