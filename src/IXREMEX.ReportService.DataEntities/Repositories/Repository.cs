/*
 * Persists and queries report-service entities through NHibernate, opening a fresh session from
 * the injected ISessionManager for every call and disposing it before returning. Each write method
 * wraps its work in one transaction, flushes and then commits, so if an exception escapes before
 * Commit, disposing the transaction rolls the changes back. Every method, read or write, runs
 * inside a lock on a static object shared by all instances of the same closed repository type, so
 * their database work never overlaps across threads. ServiceRepository adds reads for commands,
 * registered service instances, metric samples and settings on top of these generic writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Facilities.NHibernateIntegration;
using NHibernate;
using NHibernate.Linq;
using NHibernate.SqlCommand;
using IXREMEX.ReportService.DataEntities.Entities;

namespace IXREMEX.ReportService.DataEntities.Repositories
{
    /// <summary>
    /// Typed overloads take T, while the object overloads accept any mapped entity, so one
    /// repository can also write commands or samples.
    /// </summary>
    public abstract class NHibernateRepositoryBase<T> where T : IEquatable<T>
    {
        private readonly ISessionManager _sessionManager;
        /// <summary>
        /// The field is static, so there is one lock per closed generic type: all ServiceRepository
        /// instances share it, and each call holds it for its whole session, including the database
        /// round trip.
        /// </summary>
        protected static readonly object Locker = new object();

        protected NHibernateRepositoryBase(ISessionManager sessionManager)
        {
            _sessionManager = sessionManager;
        }

        /// <summary>
        /// Returns a new session on each call; the caller owns it and must dispose it, which every
        /// method here does with using.
        /// </summary>
        protected ISession GetSession()
        {
            return _sessionManager.OpenSession();
        }

        /// <summary>
        /// Opens a session and a transaction, saves, sends the pending SQL with Flush, then
        /// commits; if Save or Flush throws, Commit is skipped and disposing the transaction rolls
        /// back.
        /// </summary>
        public virtual void Add(T entity)
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    using (var t = session.BeginTransaction())
                    {
                        session.Save(entity);
                        session.Flush();
                        t.Commit();
                    }
                }
        }

        /// <summary>
        /// Same steps as Add(T) for any mapped entity; a RegisteredServiceInstance argument binds
        /// to the typed overload, and other types land here.
        /// </summary>
        public virtual void Add(object entity)
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    using (var t = session.BeginTransaction())
                    {
                        session.Save(entity);
                        session.Flush();
                        t.Commit();
                    }
                }
        }

        /// <summary>
        /// Saves the whole sequence in a single transaction, so an exception on any entity leaves
        /// none stored; an empty sequence commits an empty transaction.
        /// </summary>
        public virtual void AddAll(IEnumerable<T> entities)
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    using (var t = session.BeginTransaction())
                    {
                        foreach (var t1 in entities)
                        {
                            session.Save(t1);
                        }
                        session.Flush();
                        t.Commit();
                    }
                }
        }

        /// <summary>
        /// Object variant of AddAll, so one batch may mix different mapped entity types under one
        /// transaction.
        /// </summary>
        public virtual void AddAll(IEnumerable<object> entities)
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    using (var t = session.BeginTransaction())
                    {
                        foreach (var t1 in entities)
                        {
                            session.Save(t1);
                        }
                        session.Flush();
                        t.Commit();
                    }
                }
        }

        /// <summary>
        /// Removes the entity in its own session and transaction; the row is gone only once both
        /// Flush and Commit succeed.
        /// </summary>
        public virtual void Delete(T entity)
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    using (var t = session.BeginTransaction())
                    {
                        session.Delete(entity);
                        session.Flush();
                        t.Commit();
                    }
                }
        }

        public virtual void Delete(object entity)
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    using (var t = session.BeginTransaction())
                    {
                        session.Delete(entity);
                        session.Flush();
                        t.Commit();
                    }
                }
        }

        /// <summary>
        /// All deletions share one transaction, so they succeed or roll back together.
        /// </summary>
        public virtual void DeleteAll(IEnumerable<T> entities)
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    using (var t = session.BeginTransaction())
                    {
                        foreach (var t1 in entities)
                        {
                            session.Delete(t1);
                        }
                        session.Flush();
                        t.Commit();
                    }
                }
        }

        public virtual void DeleteAll(IEnumerable<object> entities)
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    using (var t = session.BeginTransaction())
                    {
                        foreach (var t1 in entities)
                        {
                            session.Delete(t1);
                        }
                        session.Flush();
                        t.Commit();
                    }
                }
        }

        /// <summary>
        /// Update attaches the given object to this new session and schedules an UPDATE of its
        /// mapped columns, which Flush then sends.
        /// </summary>
        public virtual void Update(T entity)
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    using (var t = session.BeginTransaction())
                    {
                        session.Update(entity);
                        session.Flush();
                        t.Commit();
                    }
                }
        }

        public virtual void Update(object entity)
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    using (var t = session.BeginTransaction())
                    {
                        session.Update(entity);
                        session.Flush();
                        t.Commit();
                    }
                }
        }

        /// <summary>
        /// Updates the sequence in one transaction; two objects with the same identifier in it make
        /// Update throw, because a session may hold only one instance per identifier.
        /// </summary>
        public virtual void UpdateAll(IEnumerable<T> entities)
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    using (var t = session.BeginTransaction())
                    {
                        foreach (var t1 in entities)
                        {
                            session.Update(t1);
                        }
                        session.Flush();
                        t.Commit();
                    }
                }
        }

        public virtual void UpdateAll(IEnumerable<object> entities)
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    using (var t = session.BeginTransaction())
                    {
                        foreach (var t1 in entities)
                        {
                            session.Update(t1);
                        }
                        session.Flush();
                        t.Commit();
                    }
                }
        }

        /// <summary>
        /// SaveOrUpdate inserts when the entity's identifier marks it as unsaved and updates
        /// otherwise, so one call handles both new and existing entities.
        /// </summary>
        public virtual void SaveOrUpdate(T entity)
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    using (var t = session.BeginTransaction())
                    {
                        session.SaveOrUpdate(entity);
                        session.Flush();
                        t.Commit();
                    }
                }
        }

        public virtual void SaveOrUpdate(object entity)
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    using (var t = session.BeginTransaction())
                    {
                        session.SaveOrUpdate(entity);
                        session.Flush();
                        t.Commit();
                    }
                }
        }
    }

    public class ServiceRepository : NHibernateRepositoryBase<RegisteredServiceInstance>
    {
        public ServiceRepository(ISessionManager sessionManager) : base(sessionManager)
        {
        }

        /// <summary>
        /// Loads an entity of any mapped type T by integer id in a short-lived session.
        /// </summary>
        public virtual T Load<T>(int id)
        {
            lock (Locker)
                using (var session = GetSession())
                    return session.Load<T>(id);
        }

        public virtual IList<Command> GetCommands()
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    // Null local used only as the alias target for the join expression; QueryOver
                    // does not assign it.
                    RegisteredServiceInstance registeredServiceInstance = null;
                    // The left outer join keeps commands that have no RegisteredServiceInstance in
                    // the list.
                    return session.QueryOver<Command>()
                        .JoinAlias(x => x.RegisteredServiceInstance, () => registeredServiceInstance, JoinType.LeftOuterJoin).List();
                }
        }

        public virtual IList<Command> GetCommands(int serviceInstanceId)
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    RegisteredServiceInstance registeredServiceInstance = null;
                    // Filtering on the joined alias drops commands with no instance, since their
                    // null ServiceInstanceId never equals the argument; for example, 5 returns
                    // only commands whose instance has ServiceInstanceId 5.
                    return session.QueryOver<Command>()
                        .JoinAlias(x => x.RegisteredServiceInstance, () => registeredServiceInstance, JoinType.LeftOuterJoin)
                        .Where(() => registeredServiceInstance.ServiceInstanceId == serviceInstanceId).List();
                }
        }

        public virtual Command GetCommand(int serverCommandId)
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    RegisteredServiceInstance registeredServiceInstance = null;
                    // Matches on ServerCommandId; SingleOrDefault yields null when no command
                    // matches and throws when more than one does.
                    return session.QueryOver<Command>()
                        .JoinAlias(x => x.RegisteredServiceInstance, () => registeredServiceInstance, JoinType.LeftOuterJoin)
                        .Where(x => x.ServerCommandId == serverCommandId).SingleOrDefault();
                }
        }

        public virtual IList<RegisteredServiceInstance> GetAllRegisteredServiceInstances()
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    // With no rows, this returns an empty list rather than null.
                    return session.QueryOver<RegisteredServiceInstance>().List();
                }
        }

        public virtual RegisteredServiceInstance GetRegisteredServiceInstance(int instanceId)
        {
            lock(Locker)
            using (var session = GetSession())
            {
                // Returns null when no instance has this ServiceInstanceId and throws if several
                // do.
                return session.QueryOver<RegisteredServiceInstance>().Where(x => x.ServiceInstanceId == instanceId)
                    .SingleOrDefault();
            }
        }

        public virtual int GetMetricSamplesCount()
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    // RowCount issues a count query, so the samples are counted without being
                    // loaded.
                    return session.QueryOver<MetricDataSample>().RowCount();
                }
        }

        public virtual IList<MetricDataSample> GetMetricsSamples()
        {
            lock (Locker)
                using (var session = GetSession())
                {
                    // Returns every stored sample in one list, with no paging or filter.
                    return session.QueryOver<MetricDataSample>().List();
                }
        }

        public virtual ReportServiceSettings GetSettingsOrDefault()
        {
            lock (Locker)
                using (var session = base.GetSession())
                {
                    // Settings are expected as at most one row: with none, a new unsaved
                    // ReportServiceSettings with its default values is returned, and with a second
                    // row SingleOrDefault throws.
                    return session.QueryOver<ReportServiceSettings>().SingleOrDefault() ?? new ReportServiceSettings();
                }
        }
    }
}
