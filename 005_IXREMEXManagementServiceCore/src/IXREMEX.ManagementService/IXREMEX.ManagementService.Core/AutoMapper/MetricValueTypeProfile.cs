using AutoMapper;
using IXREMEX.ManagementService.Contracts.DataContracts;
using MetricValueType = IXREMEX.ManagementService.DataEntities.Entities.MetricValueType;

namespace IXREMEX.ManagementService.Core.AutoMapper
{
    public class MetricValueTypeProfile : Profile
    {
        protected override void Configure()
        {
            CreateMap<MetricValueType, MetricDataTypeContract>()
                .ReverseMap();
        }
    }
}
