/*
 * Maps the change-state operation-type entity to the service-status operation-type contract and
 * back, configuring no members, so AutoMapper's default matching pairs them.
 */
using AutoMapper;
using IXREMEX.ManagementService.Contracts.DataContracts;
using ChangeStateCommandType = IXREMEX.ManagementService.DataEntities.Entities.ChangeStateCommandOperationType;

namespace IXREMEX.ManagementService.Core.AutoMapper
{
    public class ChangeStateCommandTypeProfile: Profile
    {
        public ChangeStateCommandTypeProfile()
        {
            CreateMap<ChangeStateCommandType, ServiceStatusOperationTypeDataContract>()
                .ReverseMap();
        }
    }
}
