/*
 * Maps the MetricValueType entity to MetricDataTypeContract and back; although the type names
 * differ, their members are paired by default name matching.
 */
using AutoMapper;
using IXREMEX.ManagementService.Contracts.DataContracts;
using MetricValueType = IXREMEX.ManagementService.DataEntities.Entities.MetricValueType;

namespace IXREMEX.ManagementService.Core.AutoMapper
{
    public class MetricValueTypeProfile : Profile
    {
        public MetricValueTypeProfile()
        {
            CreateMap<MetricValueType, MetricDataTypeContract>()
                .ReverseMap();
        }
    }
}
