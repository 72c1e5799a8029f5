/*
 * Builds the backup-model map for metric data samples, copying Date and flattening MeasuredMetric
 * to its Id. It lists numeric and log subtypes, so a base-typed sample maps to the matching
 * derived backup contract, and ReverseMap adds the opposite direction.
 */
using AutoMapper;
using IXREMEX.ManagementService.Core.DataManagers.Model;
using IXREMEX.ManagementService.DataEntities.Entities;

namespace IXREMEX.ManagementService.Core.AutoMapper
{
    public class MetricDataSampleBackupProfile : Profile
    {
        public MetricDataSampleBackupProfile()
        {
            CreateMap<MetricDataSample, MetricDataSampleBackupContract>()
                .ForMember(dest => dest.Date, opts => opts.MapFrom(src => src.Date))
                .ForMember(dest => dest.MeasuredMetricId, opts => opts.MapFrom(src => src.MeasuredMetric.Id))
                .Include<NumericMetricDataSample, NumericMetricDataSampleBackupContract>()
                .Include<LogMetricDataSample, LogMetricDataSampleBackupContract>()
                .ReverseMap();
        }
    }
}
