/*
 * Labels stored metric samples with result classes and counts the sample rows they provide. For
 * each interval batch of a service instance, it loads every configured metric's samples within the
 * batch range. Each sample gets the class of the interval containing it, or Ok when none does, and
 * is saved. The batch is then marked processed.
 */
using System.Collections.Generic;
using System.Linq;
using IXREMEX.ManagementService.DataEntities.Entities;
using IXREMEX.ManagementService.DataEntities.Repositories;

namespace IXREMEX.MachineLearning.Core.DecisionTreeManagers
{
	public class DecisionTreeInputProcessor
	{
		private readonly ServiceRepository _serviceRepository;

		public DecisionTreeInputProcessor(ServiceRepository serviceRepository)
		{
			_serviceRepository = serviceRepository;
		}

		public int CreateLearningSet(int serviceInstanceId)
		{
			var decisionTreeConfiguration = _serviceRepository.GetLastOrCreateTreeConfiguration(serviceInstanceId);
			var intervalBatches = _serviceRepository.GetAllIntervalBatches(serviceInstanceId, decisionTreeConfiguration.OnlyNewIntervals);

			var finalCount = 0;
			var tempMax = int.MaxValue;

			foreach (var intervalBatch in intervalBatches)
			{
				foreach (var metricType in decisionTreeConfiguration.MetricTypes)
				{
					var samples = _serviceRepository.GetAllMetricSamples(metricType.ValueType, serviceInstanceId, true, null, intervalBatch.StartDate.ToUniversalTime(), intervalBatch.EndDate.ToUniversalTime());

					ClassifySamples(samples, intervalBatch.Intervals);

					// A batch adds the smallest count of distinct sample dates among its metrics:
					// metrics with 10 and 7 dates add 7, and a batch with no metric types adds 0.
					var currentTempMax = samples.GroupBy(x => x.Date).Count();
					tempMax = currentTempMax < tempMax ? currentTempMax : tempMax;
				}

				intervalBatch.Processed = true;
				_serviceRepository.SaveOrUpdate(intervalBatch);

				finalCount += tempMax == int.MaxValue ? 0 : tempMax;
				tempMax = int.MaxValue;
			}
			System.Console.Out.WriteLine("Training set created.");
			return finalCount;
		}

		private void ClassifySamples(IList<MetricDataSample> samples, IList<Interval> intervals)
		{
			foreach (var sample in samples)
			{
				foreach (var interval in intervals)
				{
					// The start is inclusive and the end exclusive, and the first matching
					// interval wins when intervals overlap.
					if (sample.Date >= interval.StartDate.ToUniversalTime() && sample.Date < interval.EndDate.ToUniversalTime())
					{
						sample.ResultClass = interval.ResultClass;
						break;
					}
				}
				if (!sample.ResultClass.HasValue)
				{
					sample.ResultClass = MetricDataSampleResultClass.Ok;
				}
				_serviceRepository.SaveOrUpdate(sample);
			}
		}
	}
}
