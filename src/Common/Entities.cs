using System;
using System.Collections.Generic;

namespace CaldeDor.Repositories
{
    /// <summary>
    /// A stored record: its id, made anew for each new entity, and the audit fields that the
    /// repository stamps.
    /// </summary>
    public abstract class EntityBase
    {
        protected EntityBase()
        {
            ID = Guid.NewGuid();
        }

        public abstract Guid ID { get; set; }
        public abstract DateTime CreatedDate { get; protected set; }
        public abstract DateTime LastSavedDate { get; protected set; }
        public abstract Guid CreatedBy { get; protected set; }
        public abstract Guid LastSavedBy { get; protected set; }

        internal void MarkCreated(Guid userId)
        {
            CreatedDate = DateTime.UtcNow;
            CreatedBy = userId;
        }

        internal void MarkSaved(Guid userId)
        {
            LastSavedDate = DateTime.UtcNow;
            LastSavedBy = userId;
        }
    }

    public class Criteria<T> where T : EntityBase
    {
    }

    /// <summary>
    /// Reads and stores entities; Create and Update stamp the audit fields before a store saves.
    /// </summary>
    public abstract class EntityRepositoryBase<T> where T : EntityBase
    {
        public abstract List<T> GetByCriteria(Criteria<T> criteria = null);
        public abstract List<T> GetAll();
        public abstract T GetByID(Guid id);
        public abstract void DeleteByID(Guid id, Guid currentUserId);

        public virtual void Create(T entity, Guid currentUserId)
        {
            entity.MarkCreated(currentUserId);
        }

        protected void Update(T entity, Guid currentUserId)
        {
            entity.MarkSaved(currentUserId);
        }
    }
}
