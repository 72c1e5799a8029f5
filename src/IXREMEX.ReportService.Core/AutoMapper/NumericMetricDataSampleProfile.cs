/*
 * Maps numeric metric samples to contracts and back, renaming NumericValue to Value, and inherits
 * the shared member rules from the base metric map.
 */
using AutoMapper;

using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ReportService.DataEntities.Entities;

namespace IXREMEX.ReportService.Core.AutoMapper
{
    public class NumericMetricDataSampleProfile : Profile
    {
        public NumericMetricDataSampleProfile()
        {
            // For example, a sample with NumericValue 42.5 becomes a contract with Value 42.5,
            // plus the base Date and identifier mappings.
            CreateMap<NumericMetricDataSample, NumericMetricDataContract>()
                .ForMember(dest => dest.Value, opts => opts.MapFrom(src => src.NumericValue))
                .IncludeBase<MetricDataSample, MetricDataContract>();
            CreateMap<NumericMetricDataContract, NumericMetricDataSample>()
                .ForMember(dest => dest.NumericValue, opts => opts.MapFrom(src => src.Value))
                .IncludeBase<MetricDataContract, MetricDataSample>();
        }
    }
}
