/*
 * Registers AutoMapper maps both ways between the change-state command entity and its data
 * contract. OperationType is copied explicitly, and the shared command members come from the base
 * Command maps named in IncludeBase.
 */
using AutoMapper;
using IXREMEX.ManagementService.Contracts.DataContracts;
using ChangeStateCommand = IXREMEX.ManagementService.DataEntities.Entities.ChangeStateCommand;

namespace IXREMEX.ManagementService.Core.AutoMapper
{
    public class ChangeStateCommandProfile : Profile
    {
        public ChangeStateCommandProfile()
        {
            CreateMap<ChangeStateCommand, ChangeStateCommandDataContract>()
                .ForMember(dest => dest.OperationType, opts => opts.MapFrom(src => src.OperationType))
                .IncludeBase<DataEntities.Entities.Command, CommandDataContract>();

            // The reverse map is declared on its own, with IncludeBase pointing at the
            // contract-to-entity base map, instead of being made with ReverseMap.
            CreateMap<ChangeStateCommandDataContract, ChangeStateCommand>()
                .ForMember(dest => dest.OperationType, opts => opts.MapFrom(src => src.OperationType))
                .IncludeBase<CommandDataContract, DataEntities.Entities.Command>();
        }
    }
}
