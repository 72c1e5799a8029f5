/*
 * Maps the LogLevelType entity to the service's LogLevelTypeContract and back, with members paired
 * only by AutoMapper's default name matching.
 */
using AutoMapper;
using IXREMEX.ManagementService.Contracts.DataContracts;
using LogLevelType = IXREMEX.ManagementService.DataEntities.Entities.LogLevelType;

namespace IXREMEX.ManagementService.Core.AutoMapper
{
    public class LogLevelTypeProfile : Profile
    {
        public LogLevelTypeProfile()
        {
            CreateMap<LogLevelType, LogLevelTypeContract>()
                .ReverseMap();
        }
    }
}
