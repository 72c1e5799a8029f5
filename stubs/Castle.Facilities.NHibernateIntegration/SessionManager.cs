// Stand-in for the Castle NHibernate facility (not served here), written for IXREMEX from its callers:
// ISessionManager.OpenSession() over an NHibernate session factory built from settings.
// A session opened while another is open on the same thread is that session; disposing the
// outermost one commits its transaction (flushing what the repository method did) and closes it.
using System;
using System.Configuration;
using System.Reflection;
using Castle.DynamicProxy;
using NHibernate;
using NHibernate.Cfg;

namespace Castle.Facilities.NHibernateIntegration
{
    public interface ISessionManager
    {
        ISession OpenSession();
    }

    public class SessionManager : ISessionManager
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        [ThreadStatic]
        private static ScopeInterceptor _current;

        private readonly ISessionFactory _sessionFactory;

        /// <param name="connectionStringName">Name of the connection string in the application's configuration file.</param>
        /// <param name="mappingAssembly">Assembly holding the hbm.xml mappings as embedded resources.</param>
        public SessionManager(string connectionStringName, string mappingAssembly)
        {
            // Dialect, driver and auto-quoting are fixed here; the Castle facility takes them from
            // its container configuration.
            var configuration = new NHibernate.Cfg.Configuration();
            configuration.SetProperty(NHibernate.Cfg.Environment.Dialect, typeof(NHibernate.Dialect.MySQL57Dialect).AssemblyQualifiedName);
            configuration.SetProperty(NHibernate.Cfg.Environment.ConnectionDriver, typeof(NHibernate.Driver.MySqlConnector.MySqlConnectorDriver).AssemblyQualifiedName);
            configuration.SetProperty(NHibernate.Cfg.Environment.ConnectionString, ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString);
            configuration.SetProperty(NHibernate.Cfg.Environment.Hbm2ddlKeyWords, "auto-quote");
            configuration.AddAssembly(Assembly.Load(mappingAssembly));
            _sessionFactory = configuration.BuildSessionFactory();
        }

        public ISession OpenSession()
        {
            if (_current == null)
            {
                var session = _sessionFactory.OpenSession();
                session.BeginTransaction();
                _current = new ScopeInterceptor(session);
                _current.Proxy = (ISession)Generator.CreateInterfaceProxyWithTarget(typeof(ISession), session, _current);
            }
            _current.Depth++;
            return _current.Proxy;
        }

        private class ScopeInterceptor : Castle.DynamicProxy.IInterceptor
        {
            private readonly ISession _session;

            public ScopeInterceptor(ISession session)
            {
                _session = session;
            }

            public int Depth { get; set; }
            public ISession Proxy { get; set; }

            public void Intercept(IInvocation invocation)
            {
                if (invocation.Method.Name != nameof(IDisposable.Dispose))
                {
                    invocation.Proceed();
                    return;
                }
                if (--Depth > 0)
                {
                    return;
                }
                _current = null;
                try
                {
                    var transaction = _session.GetCurrentTransaction();
                    if (transaction != null && transaction.IsActive)
                    {
                        transaction.Commit();
                    }
                    else
                    {
                        _session.Flush();
                    }
                }
                finally
                {
                    _session.Dispose();
                }
            }
        }
    }
}
