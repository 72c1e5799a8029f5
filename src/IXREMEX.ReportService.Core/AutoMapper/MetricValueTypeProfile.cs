/*
 * Maps the entity metric value type to the contract metric data type and back, as two one-way maps
 * using default member matching.
 */
using AutoMapper;

using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ReportService.DataEntities.Entities;

namespace IXREMEX.ReportService.Core.AutoMapper
{
    public class MetricValueTypeProfile : Profile
    {
        public MetricValueTypeProfile()
        {
            CreateMap<MetricValueType, MetricDataTypeContract>();
            CreateMap<MetricDataTypeContract, MetricValueType>();
        }
    }
}
