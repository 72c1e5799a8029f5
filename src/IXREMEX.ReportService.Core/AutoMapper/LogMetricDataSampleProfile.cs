/*
 * Maps log metric samples to contracts and back, copying the message and log level explicitly
 * while taking the shared metric member rules from the base metric map.
 */
using AutoMapper;

using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ReportService.DataEntities.Entities;

namespace IXREMEX.ReportService.Core.AutoMapper
{
    public class LogMetricDataSampleProfile : Profile
    {
        public LogMetricDataSampleProfile()
        {
            // IncludeBase pulls in the Date, identifier, instance and value-type rules from the
            // MetricDataSample map, so they are not repeated here.
            CreateMap<LogMetricDataSample, LogMetricDataContract>()
                .ForMember(dest => dest.Message, opts => opts.MapFrom(src => src.Message))
                .ForMember(dest => dest.LogLevelType, opts => opts.MapFrom(src => src.LogLevelType))
                .IncludeBase<MetricDataSample, MetricDataContract>();

            CreateMap<LogMetricDataContract, LogMetricDataSample>()
                .ForMember(dest => dest.Message, opts => opts.MapFrom(src => src.Message))
                .ForMember(dest => dest.LogLevelType, opts => opts.MapFrom(src => src.LogLevelType))
                .IncludeBase<MetricDataContract, MetricDataSample>();
        }
    }
}
