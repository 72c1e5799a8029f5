using AutoMapper;
using IXREMEX.ManagementService.Core.DataManagers.Model;
using IXREMEX.ManagementService.DataEntities.Entities;

namespace IXREMEX.ManagementService.Core.AutoMapper
{
    public class LogLevelTypeBackupProfile : Profile
    {
        protected override void Configure()
        {
            CreateMap<LogLevelType, LogLevelTypeBackupContract>()
                .ReverseMap();
        }
    }
}
