using AutoMapper;

using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ReportService.DataEntities.Entities;

namespace IXREMEX.ReportService.Core.AutoMapper
{
    public class MetricValueTypeProfile : Profile
    {
        protected override void Configure()
        {
            CreateMap<MetricValueType, MetricDataTypeContract>();
            CreateMap<MetricDataTypeContract, MetricValueType>();
        }
    }
}
