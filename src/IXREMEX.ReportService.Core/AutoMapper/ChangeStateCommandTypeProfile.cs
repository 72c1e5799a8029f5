/*
 * Registers a two-way AutoMapper map between the entity change-state command operation type and
 * the contract service status operation type.
 */
using AutoMapper;

using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ReportService.DataEntities.Entities;

namespace IXREMEX.ReportService.Core.AutoMapper
{
    public class ChangeStateCommandTypeProfile : Profile
    {
        public ChangeStateCommandTypeProfile()
        {
            CreateMap<ChangeStateCommandOperationType, ServiceStatusOperationTypeDataContract>().ReverseMap();
        }
    }
}
