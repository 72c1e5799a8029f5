/*
 * Maps the LogLevelType entity to the backup-model contract from DataManagers.Model and back,
 * relying only on AutoMapper's default name matching.
 */
using AutoMapper;
using IXREMEX.ManagementService.Core.DataManagers.Model;
using IXREMEX.ManagementService.DataEntities.Entities;

namespace IXREMEX.ManagementService.Core.AutoMapper
{
    public class LogLevelTypeBackupProfile : Profile
    {
        public LogLevelTypeBackupProfile()
        {
            CreateMap<LogLevelType, LogLevelTypeBackupContract>()
                .ReverseMap();
        }
    }
}
