/*
 * Maps the configuration-changed command entity to its contract and back with no member rules of
 * its own. Explicit rules come only from the base Command maps named in IncludeBase, and the rest
 * from name matching.
 */
using AutoMapper;
using IXREMEX.ManagementService.Contracts.DataContracts;
using ConfigurationChangedCommand = IXREMEX.ManagementService.DataEntities.Entities.ConfigurationChangedCommand;

namespace IXREMEX.ManagementService.Core.AutoMapper
{
    public class ConfigurationChangedCommandProfile : Profile
    {
        public ConfigurationChangedCommandProfile()
        {
            CreateMap<ConfigurationChangedCommand, ConfigurationChangedCommandDataContract>()
                .IncludeBase<DataEntities.Entities.Command, CommandDataContract>();

            CreateMap<ConfigurationChangedCommandDataContract, ConfigurationChangedCommand>()
                .IncludeBase<CommandDataContract, DataEntities.Entities.Command>();
        }
    }
}
