/*
 * Defines the base two-way maps between metric samples and metric contracts, renaming the
 * identifier and value-type members. It also declares the numeric and log pairs as derived maps,
 * so mapping through a base-typed reference produces the matching subtype.
 */
using AutoMapper;

using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ReportService.DataEntities.Entities;

namespace IXREMEX.ReportService.Core.AutoMapper
{
    public class MetricDataSampleProfile : Profile
    {
        public MetricDataSampleProfile()
        {
            // UniqueIdentifier becomes CustomMetricUniqueIdentifier and MetricValueType becomes
            // TypeContract; through the Include calls, a MetricDataSample that is really a
            // NumericMetricDataSample maps to a NumericMetricDataContract.
            CreateMap<MetricDataSample, MetricDataContract>()
                .ForMember(dest => dest.Date, opts => opts.MapFrom(src => src.Date))
                .ForMember(dest => dest.CustomMetricUniqueIdentifier, opts => opts.MapFrom(src => src.UniqueIdentifier))
                .ForMember(dest => dest.ServiceInstanceId, opts => opts.MapFrom(src => src.ServiceInstanceId))
                .ForMember(dest => dest.TypeContract, opts => opts.MapFrom(src => src.MetricValueType))
                .Include<NumericMetricDataSample, NumericMetricDataContract>()
                .Include<LogMetricDataSample, LogMetricDataContract>();

            // Mirrors the renames above in the contract-to-entity direction, with the Include
            // pairs reversed to match.
            CreateMap<MetricDataContract, MetricDataSample>()
                .ForMember(dest => dest.Date, opts => opts.MapFrom(src => src.Date))
                .ForMember(dest => dest.UniqueIdentifier, opts => opts.MapFrom(src => src.CustomMetricUniqueIdentifier))
                .ForMember(dest => dest.ServiceInstanceId, opts => opts.MapFrom(src => src.ServiceInstanceId))
                .ForMember(dest => dest.MetricValueType, opts => opts.MapFrom(src => src.TypeContract))
                .Include<NumericMetricDataContract, NumericMetricDataSample>()
                .Include<LogMetricDataContract, LogMetricDataSample>();
        }
    }
}
