/*
 * Defines the AutoMapper maps from service entities to service contracts. Services map member by
 * member on matching names, while instances flatten their navigation references into plain ids.
 */
using AutoMapper;
using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.DataEntities.Entities;

namespace IXREMEX.ManagementService.Core.AutoMapper
{
    public class ServiceProfile : Profile
    {
        public ServiceProfile()
        {
            CreateMap<Service, ServiceContract>();
        }
    }

    public class ServiceInstanceProfile : Profile
    {
        public ServiceInstanceProfile()
        {
            // The contract holds ids where the entity holds references: InstanceId comes from the
            // instance's own Id, and ServiceId and ReportServiceId come from the linked entities.
            CreateMap<ServiceInstance, ServiceInstanceContract>()
                .ForMember(dest => dest.InstanceId, opts => opts.MapFrom(src => src.Id))
                .ForMember(dest => dest.ServiceId, opts => opts.MapFrom(src => src.Service.Id))
                .ForMember(dest => dest.ReportServiceId, opts => opts.MapFrom(src => src.ReportService.Id));
        }
    }
}
