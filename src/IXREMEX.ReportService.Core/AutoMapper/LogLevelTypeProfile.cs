/*
 * Registers a two-way AutoMapper map between the entity log level type and its contract
 * counterpart, so values convert in either direction.
 */
using AutoMapper;

using IXREMEX.ManagementService.Contracts.DataContracts;
using IXREMEX.ReportService.DataEntities.Entities;

namespace IXREMEX.ReportService.Core.AutoMapper
{
    public class LogLevelTypeProfile : Profile
    {
        public LogLevelTypeProfile()
        {
            CreateMap<LogLevelType, LogLevelTypeContract>().ReverseMap();
        }
    }
}
