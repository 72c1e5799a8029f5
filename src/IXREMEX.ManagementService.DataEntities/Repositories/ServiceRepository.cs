/*
 * Reads and writes the monitoring data model through NHibernate: services and their instances,
 * measured and custom metrics, configurations, metric samples, backup records, decision-tree
 * configurations and trees, notifications and intervals. Every public method opens a session from
 * GetSession inside a using block and carries a Castle Transaction attribute in Requires mode, so
 * it joins a caller's ambient transaction or starts its own. Most methods are single QueryOver
 * lookups that pull related entities through left outer joins. The get-or-create methods query
 * first and save a new row only when nothing matched. Two sample methods group raw samples by
 * whole epoch second in SQL and rebuild the dates in memory, and
 * GetAggregatedAverageNumericMetricValues then spreads those averages across a dense per-second
 * timeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Castle.Facilities.NHibernateIntegration;
using Castle.Services.Transaction;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Dialect.Function;
using NHibernate.Linq;
using NHibernate.SqlCommand;
using NHibernate.Type;
using IXREMEX.ManagementService.DataEntities.Entities;
using IXREMEX.ManagementService.DataEntities.Extensions;
using IXREMEX.ManagementService.DataEntities.Objects;

namespace IXREMEX.ManagementService.DataEntities.Repositories
{
    /// <summary>
    /// The class-level Transactional attribute lets Castle intercept the per-method Transaction
    /// attributes; every intercepted method is virtual so the proxy can override it.
    /// </summary>
    [Transactional]
    public class ServiceRepository : NHibernateRepositoryBase<Service>
    {
        /// <summary>
        /// Sessions come from the injected session manager through the base class; the repository
        /// keeps no state of its own.
        /// </summary>
        public ServiceRepository(ISessionManager sessionManager)
            : base(sessionManager)
        {
            
        }

        /// <summary>
        /// Generic load by primary key through NHibernate's Load, which may hand back an
        /// uninitialised proxy rather than query at once; Get below queries and yields null for a
        /// missing id.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual T Load<T>(int id)
        {
            using (var session = GetSession())
            {
                return session.Load<T>(id);
            }
        }

        /// <summary>
        /// Pushes pending changes in the session obtained for the current transaction to the
        /// database without ending that transaction.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual void Flush()
        {
            using (var session = GetSession())
            {
                session.Flush();
            }
        }

        /// <summary>
        /// Generic lookup by primary key; returns null when no row of type T has that id.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual T Get<T>(int id)
        {
            using (var session = GetSession())
            {
                return session.Get<T>(id);
            }
        }

        /// <summary>
        /// Returns every Service row with no filter or ordering.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual IList<Service> GetServices()
        {
            using (var session = GetSession())
            {
                return session.QueryOver<Service>()
                    .List();
            }
        }

        /// <summary>
        /// Yields null when no service has the id; QueryOver's SingleOrDefault throws if more than
        /// one row matches.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual Service GetService(int serviceId)
        {
            using (var session = GetSession())
            {
                return session.QueryOver<Service>()
                    .Where(x => x.Id == serviceId)
                    .SingleOrDefault();
            }
        }

        /// <summary>
        /// Fetches the instance together with its Service and ReportService in one query, so both
        /// references are populated when it is returned; null for an unknown id.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual ServiceInstance GetServiceInstance(int serviceInstanceId)
        {
            using (var session = GetSession())
            {
                Service service = null;
                ReportService reportService = null;

                // Left outer joins keep an instance that lacks a Service or ReportService in the
                // result, with that reference left null.
                return session.QueryOver<ServiceInstance>()
                    .JoinAlias(x => x.Service, () => service, JoinType.LeftOuterJoin)
                    .JoinAlias(x => x.ReportService, () => reportService, JoinType.LeftOuterJoin)
                    .Where(x => x.Id == serviceInstanceId)
                    .SingleOrDefault();
            }
        }

        /// <summary>
        /// Walks ServiceInstance, then ReportService, then HardwareConfiguration in a single query
        /// and hands back only the last link.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual HardwareConfiguration GetHardwareConfiguration(int serviceInstanceId)
        {
            using (var session = GetSession())
            {
                ReportService reportService = null;
                HardwareConfiguration hardwareConfiguration = null;

                // The second JoinAlias starts from the reportService alias rather than the root,
                // which is how a two-level join is expressed in QueryOver.
                var si = session.QueryOver<ServiceInstance>()
                    .JoinAlias(x => x.ReportService, () => reportService, JoinType.LeftOuterJoin)
                    .JoinAlias(() => reportService.HardwareConfiguration, () => hardwareConfiguration, JoinType.LeftOuterJoin)
                    .Where(x => x.Id == serviceInstanceId)
                    .SingleOrDefault();

                // The null-conditional chain returns null whether the instance, its report service
                // or its hardware configuration is missing.
                return si?.ReportService?.HardwareConfiguration;
            }
        }

        /// <summary>
        /// Filters on the foreign key of the Service reference; an unknown id gives an empty list,
        /// not null.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual IList<ServiceInstance> GetServiceInstances(int serviceId)
        {
            using (var session = GetSession())
            {
                return session.QueryOver<ServiceInstance>()
                    .Where(x => x.Service.Id == serviceId)
                    .List();
            }
        }

        /// <summary>
        /// Loads each MeasuredMetric of one instance with its MetricType joined in the same query.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual IList<MeasuredMetric> GetServiceInstanceMetrics(int serviceInstanceId)
        {
            using (var session = GetSession())
            {
                MetricType metricType = null;

                return session.QueryOver<MeasuredMetric>()
                    .JoinAlias(x => x.MetricType, () => metricType, JoinType.LeftOuterJoin)
                    .Where(x => x.ServiceInstance.Id == serviceInstanceId)
                    .List();
            }
        }

        /// <summary>
        /// Collects the distinct metric types that have measurements on any instance of the
        /// service.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual IList<MetricType> GetServiceMetrics(int serviceId)
        {
            using (var session = GetSession())
            {
                MetricType metricType = null;
                ServiceInstance serviceInstance = null;

                // Reads MeasuredMetric rows rather than MetricType, so a metric type appears only
                // if some instance of the service has measured it.
                return session.QueryOver<MeasuredMetric>()
                    .JoinAlias(x => x.MetricType, () => metricType, JoinType.LeftOuterJoin)
                    .JoinAlias(x => x.ServiceInstance, () => serviceInstance, JoinType.LeftOuterJoin)
                    .Where(() => serviceInstance.Service.Id == serviceId)
                    .List()
                    .Select(x => x.MetricType)
                    .Distinct()
                    .ToList();
            }
        }

        /// <summary>
        /// Returns all computed metric definitions, unfiltered; GetLastOrCreateTreeConfiguration
        /// uses the same full set for new tree configurations.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual IList<ComputedMetric> GetComputedMetrics()
        {
            using (var session = GetSession())
            {
                return session.QueryOver<ComputedMetric>()
                    .List();
            }
        }

        /// <summary>
        /// Lists the commands attached to one service instance; empty when it has none.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual IList<Command> GetServiceInstanceCommands(int serviceInstanceId)
        {
            using (var session = GetSession())
            {
                return session.QueryOver<Command>()
                    .Where(x => x.ServiceInstance.Id == serviceInstanceId)
                    .List();
            }
        }

        /// <summary>
        /// Finds the MeasuredMetric that links an instance to a metric value type, creating it on
        /// first use; custom metrics are further keyed by customMetricIdentifier.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual MeasuredMetric GetOrCreateMeasuredMetric(ServiceInstance serviceInstance, MetricValueType metricValueType, string customMetricIdentifier)
        {
            using (var session = GetSession())
            {
                MetricType metricType = null;

                // The base filter matches on instance id and the joined MetricType's ValueType, so
                // the join is required for the condition to resolve.
                var measuredMetricQuery = session.QueryOver<MeasuredMetric>()
                    .JoinAlias(x => x.MetricType, () => metricType, JoinType.LeftOuterJoin)
                    .Where(x => x.ServiceInstance.Id == serviceInstance.Id
                        && metricType.ValueType == metricValueType);

                // Custom value types can have many metric types, so the query is narrowed to the
                // CustomMetricType subclass with the given UniqueIdentifier; without this
                // SingleOrDefault could meet several rows.
                if (metricValueType == MetricValueType.Custom)
                    measuredMetricQuery = measuredMetricQuery.Where(() => metricType.GetType() == typeof(CustomMetricType)
                        && ((CustomMetricType)metricType).UniqueIdentifier == customMetricIdentifier);

                var result = measuredMetricQuery.SingleOrDefault();

                if (result == null)
                {
                    // For a custom metric the type is looked up through GetCustomMetric, otherwise
                    // by value type; either lookup yields null when nothing matches, and the new
                    // record then carries a null MetricType.
                    var mType = metricValueType == MetricValueType.Custom
                        ? GetCustomMetric(customMetricIdentifier)
                        : session.QueryOver<MetricType>()
                        .Where(x => x.ValueType == metricValueType)
                        .SingleOrDefault();
                    result = new MeasuredMetric { ServiceInstance = serviceInstance, MetricType = mType };
                    // The new record is saved within the current transaction; a second call in
                    // that transaction can find it once it has been flushed.
                    session.SaveOrUpdate(result);
                }

                return result;
            }
        }

        /// <summary>
        /// Looks up a custom metric type by its UniqueIdentifier; null when none exists, and an
        /// exception from SingleOrDefault when the identifier is duplicated.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual CustomMetricType GetCustomMetric(string uniqueIdentifier)
        {
            using (var session = GetSession())
            {
                var result = session.QueryOver<CustomMetricType>()
                    .Where(x => x.UniqueIdentifier == uniqueIdentifier)
                    .SingleOrDefault();

                return result;
            }
        }

        /// <summary>
        /// Upserts a custom metric type keyed by UniqueIdentifier, copying only the Name from the
        /// argument; the argument object itself is never saved.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual void CreateOrUpdateCustomMetricType(CustomMetricType customMetricType)
        {
            using (var session = GetSession())
            {
                var result = session.QueryOver<CustomMetricType>()
                    .Where(x => x.UniqueIdentifier == customMetricType.UniqueIdentifier)
                    .SingleOrDefault();

                if (result == null)
                {
                    // A new type is always numeric with the Custom value type, whatever those
                    // fields hold on the argument.
                    result = new CustomMetricType
                    {
                        Type = MetricDataType.Numeric,
                        ValueType = MetricValueType.Custom,
                        UniqueIdentifier = customMetricType.UniqueIdentifier
                    };
                }
                
                // Saving happens only when the name changes, so a new record whose Name already
                // equals the incoming one is not persisted, and an existing one with the same name
                // is left untouched.
                if (result.Name != customMetricType.Name) 
                {
                    result.Name = customMetricType.Name;
                    session.SaveOrUpdate(result);
                }

            }
        }

        /// <summary>
        /// Returns a service's Configuration with its ConfigurationItems already loaded, or null
        /// when the service is unknown or has no configuration.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual Configuration GetServiceConfiguration(int serviceId)
        {
            using (var session = GetSession())
            {
                Configuration cfg = null;

                // The eager fetch pulls ConfigurationItems in the same query, so the collection is
                // filled without a further round trip once this method's using block has disposed
                // the session.
                var serviceQuery = session.QueryOver<Service>()
                    .JoinAlias(x => x.Configuration, () => cfg, JoinType.LeftOuterJoin)
                    .Where(x => x.Id == serviceId)
                    .Fetch(x => x.Configuration.ConfigurationItems).Eager;

                return serviceQuery.SingleOrDefault()?.Configuration;
            }
        }

        /// <summary>
        /// Same pattern as GetServiceConfiguration, keyed by service instance instead of service.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual Configuration GetServiceInstanceConfiguration(int serviceInstanceId)
        {
            using (var session = GetSession())
            {
                Configuration cfg = null;

                var serviceInstanceQuery = session.QueryOver<ServiceInstance>()
                    .JoinAlias(x => x.Configuration, () => cfg, JoinType.LeftOuterJoin)
                    .Where(x => x.Id == serviceInstanceId)
                    .Fetch(x => x.Configuration.ConfigurationItems).Eager;

                return serviceInstanceQuery.SingleOrDefault()?.Configuration;
            }
        }

        /// <summary>
        /// Earliest sample date across every metric, found by ordering ascending and taking one
        /// row; null when no samples exist.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual DateTime? GetFirstMeasuredMetricRecordDate()
        {
            using (var session = GetSession())
            {
                return session.QueryOver<MetricDataSample>().OrderBy(x => x.Date).Asc.Take(1).SingleOrDefault()?.Date;
            }
        }

        /// <summary>
        /// Returns all samples whose Date lies within the range, both ends inclusive, with their
        /// MeasuredMetric joined.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual IList<MetricDataSample> GetMetricDataForBackup(
            DateTime fromDate,
            DateTime toDate)
        {
            using (var session = GetSession())
            {
                MeasuredMetric measuredMetric = null;

                return session.QueryOver<MetricDataSample>()
                    .JoinAlias(x => x.MeasuredMetric, () => measuredMetric, JoinType.LeftOuterJoin)
                    .Where(x => x.Date >= fromDate && x.Date <= toDate)
                    .List();
            }
        }
        
        /// <summary>
        /// Finds backup records whose date span touches the requested period.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual IList<MetricsDataSamplesBackupRecord> GetMetricsDataSamplesBackupRecords(
            DateTime fromDate,
            DateTime? toDate)
        {
            using (var session = GetSession())
            {
                IList<MetricsDataSamplesBackupRecord> backupDays;

                if (toDate != null)
                {
                    // Three overlap cases are matched: a record containing fromDate, a record
                    // containing toDate, or a record lying wholly inside the range. Example: for
                    // 10–20, records 5–12, 18–25 and 12–15 all match, while 1–5 does not.
                    backupDays = session.QueryOver<MetricsDataSamplesBackupRecord>()
                        .Where(x =>  x.DateFrom <= fromDate  && fromDate <= x.DateTo ||
                                                x.DateFrom <= toDate && toDate <= x.DateTo ||
                                                x.DateFrom >= fromDate && x.DateTo <= toDate)
                        .List();
                }
                else
                {
                    // With no end date only records that contain fromDate itself are returned.
                    backupDays = session.QueryOver<MetricsDataSamplesBackupRecord>()
                        .Where(x => x.DateFrom <= fromDate  && fromDate <= x.DateTo)
                        .List();
                }

                return backupDays;
            }
        }

        /// <summary>
        /// Returns one row per epoch second and ResultClass, holding the average NumericValue of
        /// that instance's samples for the value type, newest first.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual NumericMetricDataSample[] GetAllRatedMetricSamples(int serviceInstanceId, MetricValueType metricValueType, int? count)
        {
            using (var session = GetSession())
            {
                NumericMetricDataSample metricSample = null;
                MeasuredMetric measuredMetric = null;
                MetricType metricType = null;
                ServiceInstance serviceInstance = null;

                // The SQL template turns each sample Date into whole seconds since 1970-01-01 via
                // TIMESTAMPDIFF; it is emitted verbatim, so the database must accept that function
                // and the {d ...} date literal.
                var metricSamplesQuery = session.QueryOver(() => metricSample)
                    .JoinAlias(x => x.MeasuredMetric, () => measuredMetric, JoinType.LeftOuterJoin)
                    .JoinAlias(() => measuredMetric.MetricType, () => metricType, JoinType.LeftOuterJoin)
                    .JoinAlias(() => measuredMetric.ServiceInstance, () => serviceInstance, JoinType.LeftOuterJoin)
                    .SelectList(l =>l
                        .Select(
                            Projections.Alias(
                                Projections.GroupProperty(
                                    Projections.SqlFunction(
                                        new SQLFunctionTemplate(NHibernateUtil.Int64, "TIMESTAMPDIFF(SECOND,{d '1970-01-01'}, ?1)"),
                                        NHibernateUtil.DateTime,
                                        Projections.Property(() => metricSample.Date)
                                    )),
                                "Date"))
                        .Select(Projections.Alias(Projections.Avg(() => metricSample.NumericValue), "Value"))
                        .Select(Projections.Alias(Projections.Group(() => metricSample.ResultClass), "ResultClass")))
                    .Where(() => serviceInstance.Id == serviceInstanceId
                    && metricType.ValueType == metricValueType)
                    .Where(x => x.ResultClass != null)
                    .OrderBy(x => x.Date).Desc;

                // A null, zero or negative count returns every grouped row; a positive count keeps
                // only the newest count rows.
                var metricSamples = count != null && count > 0
                        ? metricSamplesQuery.Take(count.Value).List<object[]>()
                        : metricSamplesQuery.List<object[]>();

                // Each row is an object array ordered as the projections: seconds, average, result
                // class. Seconds are scaled to milliseconds for FromUnixTime, so 90 becomes 90000.
                var metrics = metricSamples.Select(x=> new NumericMetricDataSample
                {
                    Date = ((long)x[0] * 1000L).FromUnixTime(),
                    NumericValue = (double)x[1],
                    ResultClass = (MetricDataSampleResultClass)Enum.ToObject(typeof(MetricDataSampleResultClass), x[2])
                }).ToArray();

                // Flushes the session before returning; the samples built here are new objects
                // that the session is not tracking.
                session.Flush();

                return metrics;
            }
        }

        /// <summary>
        /// Looks up a decision-tree configuration by id; null when absent.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual DecisionTreeConfiguration GetTreeConfiguration(int configurationId)
        {
            using (var session = GetSession())
            {
                return session.QueryOver<DecisionTreeConfiguration>()
                    .Where(x => x.Id == configurationId)
                    .SingleOrDefault();
            }
        }

        /// <summary>
        /// Returns the newest tree configuration of an instance, building and saving a default one
        /// when none exists. ReadCommitted keeps the lookup to committed configurations.
        /// </summary>
        [Transaction(TransactionMode.Requires, IsolationMode = Castle.Services.Transaction.IsolationMode.ReadCommitted)]
        public virtual DecisionTreeConfiguration GetLastOrCreateTreeConfiguration(int serviceInstanceId)
        {
            using (var session = GetSession())
            {
                ServiceInstance serviceInstance = null;

                var treeConfQuery = session.QueryOver<DecisionTreeConfiguration>()
                    .JoinAlias(x => x.ServiceInstance, () => serviceInstance, JoinType.LeftOuterJoin)
                    .Where(() => serviceInstance.Id == serviceInstanceId);

                // The highest Id is taken as the latest configuration.
                var treeConfiguration = treeConfQuery.OrderBy(x => x.Id).Desc.Take(1).SingleOrDefault();

                if (treeConfiguration == null)
                {
                    // The default includes metric types whose ValueType sorts before ResponseTime
                    // in the enum, plus every computed metric.
                    var metricTypes = session.QueryOver<MetricType>()
                        .Where(x => x.ValueType < MetricValueType.ResponseTime)
                        .List();

                    var computedMetrics = session.QueryOver<ComputedMetric>().List();
                    // The instance is loaded through GetServiceInstance, reusing the alias
                    // variable as an ordinary local; because that method is virtual, the call can
                    // pass through its transaction interceptor.
                    serviceInstance = GetServiceInstance(serviceInstanceId);
                    
                    // Defaults: no tree yet, the C45 algorithm, and OnlyNewIntervals off.
                    treeConfiguration = new DecisionTreeConfiguration
                    {
                        MetricTypes = metricTypes,
                        ServiceInstance = serviceInstance,
                        Tree = null,
                        ComputedMetrics = computedMetrics,
                        Algorithm = CreateTreeAlgorithm.C45,
                        OnlyNewIntervals = false
                    };

                    session.SaveOrUpdate(treeConfiguration);
                }

                return treeConfiguration;
            }
        }
        
        /// <summary>
        /// Returns the count most recent notifications of an instance, newest first.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual IList<EvaluatedSampleNotification> GetLatestNotifications(int serviceInstanceId, int count)
        {
            using (var session = GetSession())
            {
                ServiceInstance serviceInstance = null;
                
                var notificationsQuery = session.QueryOver<EvaluatedSampleNotification>()
                    .JoinAlias(x => x.ServiceInstance, () => serviceInstance, JoinType.LeftOuterJoin)
                    .Where(() => serviceInstance.Id == serviceInstanceId)
                    .OrderBy(x => x.Date).Desc;

                return notificationsQuery.Take(count).List();
            }
        }

        /// <summary>
        /// The tree with the highest Id whose configuration belongs to the instance; null when no
        /// tree exists.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual DecisionTreeData GetLastTree(int serviceInstanceId)
        {
            using (var session = GetSession())
            {
                ServiceInstance serviceInstance = null;
                DecisionTreeConfiguration treeConfiguration = null;

                // Trees link to instances only through their configuration, hence the two-level
                // join.
                var treeQuery = session.QueryOver<DecisionTreeData>()
                    .JoinAlias(x => x.TreeConfiguration, () => treeConfiguration, JoinType.LeftOuterJoin)
                    .JoinAlias(() => treeConfiguration.ServiceInstance, () => serviceInstance, JoinType.LeftOuterJoin)
                    .Where(() => serviceInstance.Id == serviceInstanceId);

                var tree = treeQuery.OrderBy(x => x.Id).Desc.Take(1).SingleOrDefault();

                return tree;
            }
        }
        
        /// <summary>
        /// Lists intervals whose batch belongs to the service instance id, with optional batch,
        /// date and count filters.
        /// </summary>
        [Transaction(TransactionMode.Requires, IsolationMode = Castle.Services.Transaction.IsolationMode.ReadCommitted)]
        public virtual IList<Interval> GetAllIntervals(int id, int? batchId, DateTime? dateFrom, DateTime? dateTo, int? count, bool last)
        {
            using (var session = GetSession())
            {
                IntervalBatch intervalBatch = null;
                ServiceInstance serviceInstance = null;
                
                var intervalsQuery = session.QueryOver<Interval>()
                    .JoinAlias(x => x.IntervalBatch, () => intervalBatch, JoinType.LeftOuterJoin)
                    .JoinAlias(() => intervalBatch.ServiceInstance, () => serviceInstance, JoinType.LeftOuterJoin)
                    .Where(() => serviceInstance.Id == id);

                if (batchId != null)
                {
                    intervalsQuery = intervalsQuery.Where(x => x.IntervalBatch.Id == batchId);
                }
                
                // dateFrom is inclusive on StartDate, while dateTo is exclusive and checked
                // against EndDate, so an interval must end strictly before dateTo.
                if (dateFrom != null) intervalsQuery = intervalsQuery.Where(x => x.StartDate >= dateFrom.Value);
                if (dateTo != null) intervalsQuery = intervalsQuery.Where(x => x.EndDate < dateTo.Value);
                
                // A null, zero or negative count returns all matches with no ordering applied.
                if (count != null && count > 0)
                {
                    // Without last no ordering is added, so Take keeps whichever rows the database
                    // returns first.
                    if (last) intervalsQuery = intervalsQuery.OrderBy(x => x.StartDate).Desc;

                    var intervals = intervalsQuery.Take(count.Value).List();

                    // With last the newest rows are fetched by descending StartDate and then
                    // reversed to ascending. Example: starts 1 to 5 with count 2 give 4, 5.
                    if (last) intervals = intervals.Reverse().ToList();

                    return intervals;
                }

                return intervalsQuery.List();
            }
        }

        /// <summary>
        /// Lists the interval batches of an instance; onlyNew keeps those with Processed false.
        /// </summary>
        [Transaction(TransactionMode.Requires, IsolationMode = Castle.Services.Transaction.IsolationMode.ReadCommitted)]
        public virtual IList<IntervalBatch> GetAllIntervalBatches(int id, bool onlyNew)
        {
            using (var session = GetSession())
            {
                var result = session.QueryOver<IntervalBatch>()
                    .Where(x => x.ServiceInstance.Id == id);

                if (onlyNew) result = result.Where(x => x.Processed == false);

                return result.List();
            }
        }

        /// <summary>
        /// Lists raw samples of one metric value type, scoped either to one service instance or to
        /// all instances of a service, with optional UTC-converted date bounds and a count limit.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual IList<MetricDataSample> GetAllMetricSamples(MetricValueType metricValueType, int id, bool serviceInstanceMode, string customMetricUniqueIdentifier, DateTime? dateFrom, DateTime? dateTo, int? count = null, bool last = false)
        {
            using (var session = GetSession())
            {
                MetricDataSample metricSample = null;
                MeasuredMetric measuredMetric = null;
                MetricType metricType = null;
                ServiceInstance serviceInstance = null;
                Service service = null;

                var metricSamplesQuery = session.QueryOver(() => metricSample)
                    .JoinAlias(x => x.MeasuredMetric, () => measuredMetric, JoinType.LeftOuterJoin)
                    .JoinAlias(() => measuredMetric.MetricType, () => metricType, JoinType.LeftOuterJoin)
                    .JoinAlias(() => measuredMetric.ServiceInstance, () => serviceInstance, JoinType.LeftOuterJoin);

                if (metricValueType == MetricValueType.Custom)
                {
                    // A custom value type cannot be resolved without its identifier, so a blank
                    // one throws ArgumentException before any query runs.
                    if (string.IsNullOrWhiteSpace(customMetricUniqueIdentifier)) throw new ArgumentException();

                    metricSamplesQuery = metricSamplesQuery.Where(() => metricType.GetType() == typeof(CustomMetricType)
                        && ((CustomMetricType)metricType).UniqueIdentifier == customMetricUniqueIdentifier);
                }
                
                // serviceInstanceMode decides whether id is an instance id or a service id; the
                // service join is added only in service mode.
                if (serviceInstanceMode)
                {
                    metricSamplesQuery = metricSamplesQuery.Where(() =>
                        serviceInstance.Id == id && metricType.ValueType == metricValueType);
                }
                else
                {
                    metricSamplesQuery = metricSamplesQuery
                        .JoinAlias(() => serviceInstance.Service, () => service, JoinType.LeftOuterJoin)
                        .Where(() => service.Id == id 
                            && metricType.ValueType == metricValueType);
                }
                
                // Bounds are converted with ToUniversalTime, so an Unspecified-kind value is
                // treated as local time; dateFrom is inclusive and dateTo exclusive.
                if (dateFrom != null) metricSamplesQuery = metricSamplesQuery.Where(x => x.Date >= dateFrom.Value.ToUniversalTime());
                if (dateTo != null) metricSamplesQuery = metricSamplesQuery.Where(x => x.Date < dateTo.Value.ToUniversalTime());

                if (count != null && count > 0)
                {
                    // Same count logic as GetAllIntervals: last takes the newest count samples by
                    // Date and reverses them to ascending order.
                    if (last) metricSamplesQuery = metricSamplesQuery.OrderBy(x => x.Date).Desc;

                    var metricSamples = metricSamplesQuery
                        .Take(count.Value).List();

                    if (last) metricSamples = metricSamples.Reverse().ToList();

                    return metricSamples;
                }

                return metricSamplesQuery
                    .List();
            }
        }
        
        /// <summary>
        /// Produces a dense per-second series of average numeric values, one slot per second, with
        /// NumericValue null where no sample fell.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public virtual IList<AggregatedNumericMetricDataSample> GetAggregatedAverageNumericMetricValues(MetricValueType metricValueType, int id, bool serviceInstanceMode, string customMetricUniqueIdentifier, DateTime? dateFrom, DateTime? dateTo, int? count, bool last)
        {
            using (var session = GetSession())
            {
                NumericMetricDataSample metricSample = null;
                MeasuredMetric measuredMetric = null;
                MetricType metricType = null;
                ServiceInstance serviceInstance = null;
                Service service = null;

                var metricSamplesQuery = session.QueryOver(() => metricSample)
                    .JoinAlias(x => x.MeasuredMetric, () => measuredMetric, JoinType.LeftOuterJoin)
                    .JoinAlias(() => measuredMetric.MetricType, () => metricType, JoinType.LeftOuterJoin)
                    .JoinAlias(() => measuredMetric.ServiceInstance, () => serviceInstance, JoinType.LeftOuterJoin);

                if (metricValueType == MetricValueType.Custom)
                {
                    // Same scoping as GetAllMetricSamples, but the projection below turns rows
                    // into per-second averages.
                    if (string.IsNullOrWhiteSpace(customMetricUniqueIdentifier)) throw new ArgumentException();

                    metricSamplesQuery = metricSamplesQuery.Where(() => metricType.GetType() == typeof(CustomMetricType)
                        && ((CustomMetricType)metricType).UniqueIdentifier == customMetricUniqueIdentifier);
                }
                
                if (serviceInstanceMode)
                {
                    metricSamplesQuery = metricSamplesQuery.Where(() =>
                        serviceInstance.Id == id && metricType.ValueType == metricValueType);
                }
                else
                {
                    metricSamplesQuery = metricSamplesQuery
                        .JoinAlias(() => serviceInstance.Service, () => service, JoinType.LeftOuterJoin)
                        .Where(() => service.Id == id
                                     && metricType.ValueType == metricValueType);
                }

                // Samples are grouped by whole epoch seconds; unlike GetAllRatedMetricSamples,
                // ResultClass is not grouped, so all classes are averaged together.
                metricSamplesQuery = metricSamplesQuery.SelectList(l => l
                    .Select(
                        Projections.Alias(
                            Projections.GroupProperty(
                                Projections.SqlFunction(
                                    new SQLFunctionTemplate(NHibernateUtil.Int64, "TIMESTAMPDIFF(SECOND,{d '1970-01-01'}, ?1)"),
                                    NHibernateUtil.DateTime,
                                    Projections.Property(() => metricSample.Date)
                                )),
                            "Date"))
                        .Select(Projections.Alias(Projections.Avg(() => metricSample.NumericValue), "Value")));
                
                // These bounds are used as given, without UTC conversion, and both are inclusive.
                if (dateFrom != null) metricSamplesQuery = metricSamplesQuery.Where(() => metricSample.Date >= dateFrom.Value);
                if (dateTo != null) metricSamplesQuery = metricSamplesQuery.Where(() => metricSample.Date <= dateTo.Value);

                IList<object[]> metricSamples;
                
                // A positive count limits grouped rows; with last the newest seconds are taken and
                // reversed to ascending.
                if (count != null && count > 0)
                {
                    if (last) metricSamplesQuery = metricSamplesQuery.OrderBy(x => x.Date).Desc;

                    metricSamples = metricSamplesQuery
                        .Take(count.Value).List<object[]>();

                    if (last) metricSamples = metricSamples.Reverse().ToList();
                }
                else
                {
                    metricSamples = metricSamplesQuery
                           .List<object[]>();
                }
                
                // Seconds are scaled to milliseconds for FromUnixTime, as in
                // GetAllRatedMetricSamples.
                var rawSamples = metricSamples.Select(x => new NumericMetricDataSample()
                {
                    Date = ((long) x[0] * 1000L).FromUnixTime(),
                    NumericValue = (double) x[1]
                }).ToList();

                // The timeline ends at dateTo truncated to whole seconds, or at the current UTC
                // time.
                var finalValue = dateTo?.TruncateToSeconds() ?? DateTime.UtcNow;
            
                // The start is found in order: last with a count steps count seconds back from the
                // end; otherwise dateFrom, otherwise the first returned sample's date, which is
                // only the earliest when rows came back sorted.
                DateTime? resultDateFrom = last && count != null 
                    ? finalValue.AddSeconds(-count.Value) 
                    : dateFrom ?? rawSamples.FirstOrDefault()?.Date;
                
                // When there is still no start but a count was given, it falls back to count
                // seconds before the end.
                if (resultDateFrom == null && count != null)
                {
                    resultDateFrom = finalValue.AddSeconds(-count.Value);
                }
                
                // No dateFrom, no samples and no count leaves no start point, so an empty list is
                // returned.
                if (resultDateFrom == null) return new List<AggregatedNumericMetricDataSample>();
                
                finalValue = finalValue.TruncateToSeconds();
                resultDateFrom = resultDateFrom.Value.TruncateToSeconds();

                // The slot count is count when given, otherwise the whole seconds between start
                // and end. A count of zero gives an empty list; a negative value, including a
                // start later than the end, makes Enumerable.Range throw
                // ArgumentOutOfRangeException.
                var timeFrame = count ?? (int)(finalValue - resultDateFrom.Value).TotalSeconds;
                
                // Example: dateTo 10:00:05.7, count 5, last true gives end 10:00:05, start
                // 10:00:00 and slots 10:00:00 to 10:00:04.
                var resultSamples = Enumerable.Range(0, timeFrame)
                    .Select(x => new AggregatedNumericMetricDataSample
                    {
                        Date = resultDateFrom.Value.AddSeconds(x).TruncateToSeconds(),
                        NumericValue = null
                    }).ToList();
                
                foreach (NumericMetricDataSample sample in rawSamples)
                {
                    // The slot index is the sample's offset in seconds from the start; in the
                    // example a sample at 10:00:03 lands in slot 3.
                    int index = (int) (sample.Date - resultDateFrom.Value).TotalSeconds;
                    // Samples before the start or at or after the last slot are dropped, so the
                    // 10:00:05 sample in the example is discarded.
                    if (index >= 0 && index < resultSamples.Count)
                    {
                        resultSamples[index].NumericValue = sample.NumericValue;
                    }
                }
            
                return resultSamples;
            }
        }
    }
}
