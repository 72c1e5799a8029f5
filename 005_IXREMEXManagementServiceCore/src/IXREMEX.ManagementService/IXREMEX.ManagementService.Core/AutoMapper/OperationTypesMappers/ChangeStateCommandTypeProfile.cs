using AutoMapper;
using IXREMEX.ManagementService.Contracts.DataContracts;
using ChangeStateCommandType = IXREMEX.ManagementService.DataEntities.Entities.ChangeStateCommandOperationType;

namespace IXREMEX.ManagementService.Core.AutoMapper
{
    public class ChangeStateCommandTypeProfile: Profile
    {
        protected override void Configure()
        {
            CreateMap<ChangeStateCommandType, ServiceStatusOperationTypeDataContract>()
                .ReverseMap();
        }
    }
}
