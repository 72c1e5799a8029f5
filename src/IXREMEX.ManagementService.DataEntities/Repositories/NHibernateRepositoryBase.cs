#region Directives

using System.Collections.Generic;
using Castle.Facilities.NHibernateIntegration;
using Castle.Services.Transaction;
using NHibernate;

#endregion

namespace IXREMEX.ManagementService.DataEntities.Repositories {
    /// <summary>
    ///     Superclass providing basic CRUD (Create, Read, Update, Delete) methods for all NHibernate repositories.
    /// </summary>
    /// <typeparam name="T">Type used by the repository.</typeparam>
    [Transactional]
    public abstract class NHibernateRepositoryBase<T> where T : System.IEquatable<T> {
        private readonly ISessionManager m_sessionManager;

        /// <summary>
        ///     Constructs a new <see cref="NHibernateRepositoryBase{T}" />.
        /// </summary>
        /// <param name="sessionManager">Injected session manager, supplying access to the NHibernate database sessions.</param>
        protected NHibernateRepositoryBase(ISessionManager sessionManager) {
            // No null check is made here, so a null manager only fails at the first session
            // request.
            m_sessionManager = sessionManager;
        }

        /// <summary>
        ///     Gets a specific <see cref="object" /> with a given Id.
        /// </summary>
        /// <typeparam name="TFindType">Type of object to search for.</typeparam>
        /// <param name="id">Id of the <see cref="object" /> to find.</param>
        /// <returns>The <see cref="object" /> with the given Id.</returns>
        [Transaction(TransactionMode.Requires)]
        public virtual TFindType FindById<TFindType>(int id) {
            // Methods are virtual so the Castle proxy can wrap them; a non-virtual member would
            // run without the interceptor and outside any transaction.
            using (ISession session = GetSession()) {
                // Get returns null when no row has this id, so callers must check before use.
                return session.Get<TFindType>(id);
            }
        }

        /// <summary>
        ///     Gets the session this repository is using.
        /// </summary>
        /// <returns>Handle to the session.</returns>
        protected ISession GetSession() {
            // Every method here obtains its session through the manager rather than keeping one,
            // so the session belongs to the ambient transaction opened by the Transaction
            // attribute.
            return m_sessionManager.OpenSession();
        }

        /// <summary>
        ///     Adds a typed <see cref="entity" /> to the current session.
        /// </summary>
        /// <param name="entity">The entity to be added.</param>
        [Transaction(TransactionMode.Requires)]
        public virtual void Add(T entity) {
            using (ISession session = GetSession()) {
                // Save assigns the identifier, but rows are only written when the session flushes
                // or the transaction commits.
                session.Save(entity);
            }
        }

        /// <summary>
        ///     Adds a typed <see cref="entity" /> to the current session.
        /// </summary>
        /// <remarks>This method is not type-safe.</remarks>
        /// <param name="entity">The <see cref="object">entity</see> to be added.</param>
        [Transaction(TransactionMode.Requires)]
        public virtual void Add(object entity) {
            using (ISession session = GetSession()) {
                session.Save(entity);
            }
        }

        /// <summary>
        ///     Adds a list of typed <see cref="entities" /> to the current session.
        /// </summary>
        /// <param name="entities">The <see cref="IEnumerable{T}">enumeration</see> of entities to be added.</param>
        [Transaction(TransactionMode.Requires)]
        public virtual void AddAll(IEnumerable<T> entities) {
            using (ISession session = GetSession()) {
                // All items share one session and one transaction. If an exception is thrown
                // partway, the earlier saves are rolled back too. An empty sequence does nothing.
                foreach (T entity in entities) {
                    session.Save(entity);
                }
            }
        }

        /// <summary>
        ///     Adds a list of typed <see cref="entities" /> to the current session.
        /// </summary>
        /// <remarks>This method is not type-safe.</remarks>
        /// <param name="entities">The <see cref="IEnumerable{T}">enumeration</see> <see cref="object" /> of entities to be added.</param>
        [Transaction(TransactionMode.Requires)]
        public virtual void AddAll(IEnumerable<object> entities) {
            using (ISession session = GetSession()) {
                foreach (object entity in entities) {
                    session.Save(entity);
                }
            }
        }

        /// <summary>
        ///     Deletes the typed <see:entity" /> from the current session.
        /// </summary>
        /// <param name="entity">The typed <see:entity">entity</see> to be deleted.</param>
        [Transaction(TransactionMode.Requires)]
        public virtual void Delete(T entity) {
            using (ISession session = GetSession()) {
                // The delete is only scheduled here; the row is removed when the session flushes
                // or the transaction commits.
                session.Delete(entity);
            }
        }

        /// <summary>
        ///     Deletes the typed <see:entity" /> from the current session.
        /// </summary>
        /// <remarks>This method is not type-safe.</remarks>
        /// <param name="entity">The <see cref="object">entity</see> to be deleted.</param>
        [Transaction(TransactionMode.Requires)]
        public virtual void Delete(object entity) {
            using (ISession session = GetSession()) {
                session.Delete(entity);
            }
        }

        /// <summary>
        ///     Deletes the list of typed <see:entities" /> from the current session.
        /// </summary>
        /// <param name="entities">The <see cref="IEnumerable{T}">enumeration</see> of entities to be deleted.</param>
        [Transaction(TransactionMode.Requires)]
        public virtual void DeleteAll(IEnumerable<T> entities) {
            using (ISession session = GetSession()) {
                foreach (T entity in entities) {
                    session.Delete(entity);
                }
            }
        }

        /// <summary>
        ///     Deletes the list of typed <see:entities" /> from the current session.
        /// </summary>
        /// <remarks>This method is not type-safe.</remarks>
        /// <param name="entities">The <see cref="IEnumerable{T}">enumeration</see> <see cref="object" /> of entities to be deleted.</param>
        [Transaction(TransactionMode.Requires)]
        public virtual void DeleteAll(IEnumerable<object> entities) {
            using (ISession session = GetSession()) {
                foreach (object item in entities) {
                    session.Delete(item);
                }
            }
        }

        /// <summary>
        ///     Updates a <see cref="entity" />.
        /// </summary>
        /// <param name="entity">The typed <see:entity">entity</see> to be updated..</param>
        [Transaction(TransactionMode.Requires)]
        public virtual void Update(T entity) {
            using (ISession session = GetSession()) {
                // Update attaches a detached instance. It throws if the session already holds a
                // different instance with the same id.
                session.Update(entity);
            }
        }

        /// <summary>
        ///     Updates a <see cref="entity" />.
        /// </summary>
        /// <remarks>This method is not type-safe.</remarks>
        /// <param name="entity">The <see cref="object">entity</see> to be updated.</param>
        [Transaction(TransactionMode.Requires)]
        public virtual void Update(object entity) {
            using (ISession session = GetSession()) {
                session.Update(entity);
            }
        }

        /// <summary>
        ///     Updates a <see cref="entities" />.
        /// </summary>
        /// <param name="entities">The <see cref="IEnumerable{T}">enumeration</see> of entities to updated.</param>
        [Transaction(TransactionMode.Requires)]
        public virtual void UpdateAll(IEnumerable<T> entities) {
            using (ISession session = GetSession()) {
                foreach (T entity in entities) {
                    session.Update(entity);
                }
            }
        }

        /// <summary>
        ///     Updates a <see cref="entities" />.
        /// </summary>
        /// <remarks>This method is not type-safe.</remarks>
        /// <param name="entities">The <see cref="IEnumerable{T}">enumeration</see> of entities to updated.</param>
        [Transaction(TransactionMode.Requires)]
        public virtual void UpdateAll(IEnumerable<object> entities) {
            using (ISession session = GetSession()) {
                foreach (object item in entities) {
                    session.Update(item);
                }
            }
        }

        /// <summary>
        ///     Saves or Updates an <see cref="entity" />.
        /// </summary>
        /// <param name="entity">The typed entity to be updated..</param>
        [Transaction(TransactionMode.Requires)]
        public virtual void SaveOrUpdate(T entity) {
            using (ISession session = GetSession()) {
                // NHibernate chooses insert or update from the entity's identifier and its mapped
                // unsaved-value, so an entity with an assigned id that was never stored may be
                // sent as an update.
                session.SaveOrUpdate(entity);
            }
        }

        /// <summary>
        ///     Saves or Updates an <see cref="entity" />.
        /// </summary>
        [Transaction(TransactionMode.Requires, IsolationMode.Serializable)]
        public virtual void SaveOrUpdate(object entity) {
            // Unlike the typed overload, this one asks for serializable isolation. With Requires,
            // that applies only when this call starts the transaction, not when it joins an
            // existing one.
            using (ISession session = GetSession()) {
                session.SaveOrUpdate(entity);
            }
        }
    }
}
