/*
 * Contract for an entity that wraps a DataPoint: a settable identity, read-only creation and
 * last-save stamps, a deletion flag set through Delete, and Initialize to bind the DataPoint.
 */
using System;
using CaldeDor.Dataspace;

namespace CaldeDor.Repositories.DynamoDB
{
    public interface IDataPointEntity
    {
        DataPoint DataPoint { get; }
        Guid ID { get; set; }
        DateTime CreatedDate { get; }
        DateTime LastSavedDate { get; }
        Guid CreatedBy { get; }
        Guid LastSavedBy { get; }
        bool IsDeleted { get; }
        void Delete();
        void Initialize(DataPoint dp);
    }
}
