/*
 * Archives measured metric samples older than a configured number of months into blob storage, and
 * restores them on demand. MoveOldMetricsDataToBlob walks backwards one calendar month at a time.
 * For each month it serializes the samples to JSON, writes them under a new GUID key, records that
 * key with the month's range in a backup record, and deletes the rows.
 * RestoreOldMetricsDataFromBlob reverses this for the backup records the repository returns for a
 * date range. Both methods rely on AutoMapper mappings between the sample entities and the backup
 * contracts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using AutoMapper;
using IXREMEX.ManagementService.Core.BlobStorage;
using IXREMEX.ManagementService.Core.DataManagers.Model;
using IXREMEX.ManagementService.DataEntities.Entities;
using IXREMEX.ManagementService.DataEntities.Repositories;

namespace IXREMEX.ManagementService.Core.DataManagers
{
    public class BackupMetricsDataManager
    {
        private readonly ServiceRepository _serviceRepository;
        private readonly IBlobStorage _blobStorage;
        /// <summary>
        /// Number of months before now whose data stays in the database; GetMoveEndDate subtracts
        /// it from the current UTC time.
        /// </summary>
        private readonly int _measuredSamplesMoveToBlobMonthsOffset;

        public BackupMetricsDataManager(ServiceRepository serviceRepository, IBlobStorage blobStorage, int measuredSamplesMoveToBlobMonthsOffset)
        {
            _serviceRepository = serviceRepository;
            _blobStorage = blobStorage;
            _measuredSamplesMoveToBlobMonthsOffset = measuredSamplesMoveToBlobMonthsOffset;
        }

        public void RestoreOldMetricsDataFromBlob(DateTime fromDate, DateTime? toDate)
        {
            var backupRecords =_serviceRepository.GetMetricsDataSamplesBackupRecords(fromDate, toDate);

            foreach (var backupRecord in backupRecords)
            {
                var data = _blobStorage.ReadData(backupRecord.BlobKey);
                if (data != null)
                {
                    using (var memoryStream = new MemoryStream(data))
                    {
                        var items = (IList<MetricDataSampleBackupContract>)new DataContractJsonSerializer(typeof(IList<MetricDataSampleBackupContract>)).ReadObject(memoryStream);
                        var metricsDataSamples = Mapper.Map<IList<MetricDataSample>>(items);

                        _serviceRepository.AddAll(metricsDataSamples);
                    }

                    // The blob is deleted only after its samples were added back.
                    _blobStorage.DeleteData(backupRecord.BlobKey);
                }
                // The backup record is deleted even when the blob read returned null, so a record
                // whose blob is missing is dropped.
                _serviceRepository.Delete(_serviceRepository.Load<MetricsDataSamplesBackupRecord>(backupRecord.Id));
            }
        }

        public void MoveOldMetricsDataToBlob()
        {
            var currentDate = DateTime.UtcNow;
            // Despite its name, this is the upper bound of the first month to archive; moveEndDate
            // below is the lower bound, one month earlier.
            var moveStartDate = GetMoveEndDate(currentDate);

            var minDateToMove = _serviceRepository.GetFirstMeasuredMetricRecordDate();

            if (!minDateToMove.HasValue)
                return;

            var moveEndDate = moveStartDate.AddMonths(-1);
            // Stops once the upper bound reaches the oldest sample date; months without data are
            // skipped, but the walk continues.
            while (moveStartDate > minDateToMove)
            {
                var oldData = _serviceRepository.GetMetricDataForBackup(moveEndDate, moveStartDate);

                if (oldData.Any())
                {
                    var items = Mapper.Map<IList<MetricDataSampleBackupContract>>(oldData);

                    using (var memoryStream = new MemoryStream())
                    {
                        var blobKey = Guid.NewGuid().ToString();

                        var jsonSerializer = new DataContractJsonSerializer(items.GetType());
                        jsonSerializer.WriteObject(memoryStream, items);

                        // The blob is written before the record is added and the rows are deleted,
                        // so a failed write leaves the samples in place.
                        _blobStorage.WriteData(blobKey, memoryStream.ToArray());

                        _serviceRepository.Add(new MetricsDataSamplesBackupRecord
                        {
                            DateFrom = moveEndDate,
                            DateTo = moveStartDate,
                            BlobKey = blobKey
                        });

                        _serviceRepository.DeleteAll(oldData);
                    }
                }

                moveStartDate = moveEndDate;
                moveEndDate = moveStartDate.AddMonths(-1);
            }
        }

        private DateTime GetMoveEndDate(DateTime date)
        {
            // Returns midnight on the first day of the month lying offset months before date; for
            // example, a date in month 7 with offset 3 gives day 1 of month 4.
            var currentDateWithOffset = date.AddMonths(-_measuredSamplesMoveToBlobMonthsOffset);

            return new DateTime(currentDateWithOffset.Year, currentDateWithOffset.Month, 1,0,0,0);
        }
    }
}
