/*
 * Maps hardware configuration entities to contracts and back, naming ReportServiceId, CpuCores,
 * CpuName and TotalMemory explicitly. Each source and destination name already match, so these
 * rules restate what name matching would do.
 */
using AutoMapper;
using IXREMEX.ManagementService.Contracts.DataContracts;
using ServiceInstance = IXREMEX.ManagementService.DataEntities.Entities.ServiceInstance;

namespace IXREMEX.ManagementService.Core.AutoMapper
{
    public class HardwareConfigurationProfile : Profile
    {
        public HardwareConfigurationProfile()
        {
            // ReverseMap turns each of these rules into the matching contract-to-entity rule.
            CreateMap<DataEntities.Entities.HardwareConfiguration, HardwareConfigurationContract>()
                .ForMember(dest => dest.ReportServiceId, opts => opts.MapFrom(src => src.ReportServiceId))
                .ForMember(dest => dest.CpuCores, opts => opts.MapFrom(src => src.CpuCores))
                .ForMember(dest => dest.CpuName, opts => opts.MapFrom(src => src.CpuName))
                .ForMember(dest => dest.TotalMemory, opts => opts.MapFrom(src => src.TotalMemory))
                .ReverseMap();
        }
    }
}
