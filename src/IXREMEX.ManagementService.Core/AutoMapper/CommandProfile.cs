/*
 * Defines the base map from the Command entity to CommandDataContract, renaming Id to CommmandId
 * and flattening ServiceInstance.Id. It also lists the change-state and configuration-changed
 * subtypes, so mapping a base-typed command picks the derived map.
 */
using AutoMapper;
using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ManagementService.DataEntities.Entities;

namespace IXREMEX.ManagementService.Core.AutoMapper
{
    public class CommandProfile : Profile
    {
        public CommandProfile()
        {
            // ReverseMap also yields the contract-to-entity base map that the subtype profiles'
            // reverse maps name in IncludeBase.
            CreateMap<Command, CommandDataContract>()
                .ForMember(dest => dest.CommmandId, opts => opts.MapFrom(src => src.Id))
                .ForMember(dest => dest.Date, opts => opts.MapFrom(src => src.Date))
                .ForMember(dest => dest.ServiceInstanceId, opts => opts.MapFrom(src => src.ServiceInstance.Id))
                .Include<ChangeStateCommand, ChangeStateCommandDataContract>()
                .Include<ConfigurationChangedCommand, ConfigurationChangedCommandDataContract>()
                .ReverseMap();
        }
    }
}
