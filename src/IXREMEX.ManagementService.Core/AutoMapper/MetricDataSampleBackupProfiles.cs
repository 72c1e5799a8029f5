/*
 * Maps numeric and log sample entities to their backup contracts and back. IncludeBase reuses the
 * MetricDataSample to MetricDataSampleBackupContract maps for the shared members, so those base
 * maps must be configured in the same mapper configuration as these profiles.
 */
using AutoMapper;
using IXREMEX.ManagementService.Core.DataManagers.Model;
using IXREMEX.ManagementService.DataEntities.Entities;

namespace IXREMEX.ManagementService.Core.AutoMapper
{
    public class NumericMetricDataSampleBackupProfile : Profile
    {
        public NumericMetricDataSampleBackupProfile()
        {
            // The entity keeps its number as NumericValue while the contract names it Value, so
            // each direction maps that member explicitly and leaves the rest to matching names.
            CreateMap<NumericMetricDataSample, NumericMetricDataSampleBackupContract>()
                .ForMember(dest => dest.Value, opts => opts.MapFrom(src => src.NumericValue))
                .IncludeBase<MetricDataSample, MetricDataSampleBackupContract>();
            CreateMap<NumericMetricDataSampleBackupContract, NumericMetricDataSample>()
                .ForMember(dest => dest.NumericValue, opts => opts.MapFrom(src => src.Value))
                .IncludeBase<MetricDataSampleBackupContract, MetricDataSample>();
        }
    }

    public class LogMetricDataSampleBackupProfile : Profile
    {
        public LogMetricDataSampleBackupProfile()
        {
            // Log samples need no member rules of their own: Message and LogLevelType map by name,
            // and the base map covers the shared members.
            CreateMap<LogMetricDataSample, LogMetricDataSampleBackupContract>()
                .IncludeBase<MetricDataSample, MetricDataSampleBackupContract>();
            CreateMap<LogMetricDataSampleBackupContract, LogMetricDataSample>()
                .IncludeBase<MetricDataSampleBackupContract, MetricDataSample>();
        }
    }
}
