/*
 * Maps configuration items between entities and contracts for four value kinds: text, integer,
 * float and date. The base map copies Name and ModifiedDate and lists each subtype through
 * Include, so an entity typed as the base yields the matching derived contract. Each subtype
 * profile renames its own value column (TextValue, IntValue, FloatValue or DateValue) to the
 * contract's single Value member in both directions, and inherits the base rules through
 * IncludeBase.
 */
using AutoMapper;
using IXREMEX.ManagementService.Contracts.DataContracts;
using DateConfigurationItem = IXREMEX.ManagementService.DataEntities.Entities.DateConfigurationItem;
using FloatConfigurationItem = IXREMEX.ManagementService.DataEntities.Entities.FloatConfigurationItem;
using IntegerConfigurationItem = IXREMEX.ManagementService.DataEntities.Entities.IntegerConfigurationItem;
using TextConfigurationItem = IXREMEX.ManagementService.DataEntities.Entities.TextConfigurationItem;

namespace IXREMEX.ManagementService.Core.AutoMapper
{
    public class ConfigurationItemProfile : Profile
    {
        public ConfigurationItemProfile()
        {
            // ReverseMap supplies the contract-to-entity base map that each reverse subtype map
            // below names in IncludeBase.
            CreateMap<DataEntities.Entities.ConfigurationItem, ConfigurationItemContract>()
                .ForMember(dest => dest.ModifiedDate, opts => opts.MapFrom(src => src.ModifiedDate))
                .ForMember(dest => dest.Name, opts => opts.MapFrom(src => src.Name))
                .Include<TextConfigurationItem, TextConfigurationItemContract>()
                .Include<IntegerConfigurationItem, IntegerConfigurationItemContract>()
                .Include<FloatConfigurationItem, FloatConfigurationItemContract>()
                .Include<DateConfigurationItem, DateConfigurationItemContract>()
                .ReverseMap();
        }
    }

    public class TextConfigurationItemProfile : Profile
    {
        public TextConfigurationItemProfile()
        {
            // Example: an entity with TextValue "on" becomes a contract whose Value is "on", with
            // Name and ModifiedDate filled by the base map.
            CreateMap<TextConfigurationItem, TextConfigurationItemContract>()
                .ForMember(dest => dest.Value, opts => opts.MapFrom(src => src.TextValue))
                .IncludeBase<DataEntities.Entities.ConfigurationItem, ConfigurationItemContract>();

            // Sends Value back into TextValue, because default matching pairs only same-named
            // members, and Value and TextValue differ.
            CreateMap<TextConfigurationItemContract, TextConfigurationItem>()
                .ForMember(dest => dest.TextValue, opts => opts.MapFrom(src => src.Value))
                .IncludeBase<ConfigurationItemContract, DataEntities.Entities.ConfigurationItem>();
        }
    }

    public class IntegerConfigurationItemProfile : Profile
    {
        public IntegerConfigurationItemProfile()
        {
            // Example: IntValue 42 on the entity arrives as Value 42 on the contract, while the
            // base rules still apply through IncludeBase.
            CreateMap<DataEntities.Entities.IntegerConfigurationItem, IntegerConfigurationItemContract>()
                .ForMember(dest => dest.Value, opts => opts.MapFrom(src => src.IntValue))
                .IncludeBase<DataEntities.Entities.ConfigurationItem, ConfigurationItemContract>();

            // Writes the contract's Value into IntValue and keeps the reverse base rules for Name
            // and ModifiedDate.
            CreateMap<IntegerConfigurationItemContract, IntegerConfigurationItem>()
                .ForMember(dest => dest.IntValue, opts => opts.MapFrom(src => src.Value))
                .IncludeBase<ConfigurationItemContract, DataEntities.Entities.ConfigurationItem>();
        }
    }

    public class FloatConfigurationItemProfile : Profile
    {
        public FloatConfigurationItemProfile()
        {
            // FloatValue is renamed to Value; the other members follow the base map.
            CreateMap<FloatConfigurationItem, FloatConfigurationItemContract>()
                .ForMember(dest => dest.Value, opts => opts.MapFrom(src => src.FloatValue))
                .IncludeBase<DataEntities.Entities.ConfigurationItem, ConfigurationItemContract>();

            // Without this rule the contract's Value would not reach FloatValue, as the names
            // differ.
            CreateMap<FloatConfigurationItemContract, FloatConfigurationItem>()
                .ForMember(dest => dest.FloatValue, opts => opts.MapFrom(src => src.Value))
                .IncludeBase<ConfigurationItemContract, DataEntities.Entities.ConfigurationItem>();
        }
    }

    public class DateConfigurationItemProfile : Profile
    {
        public DateConfigurationItemProfile()
        {
            // DateValue on the entity becomes Value on the contract.
            CreateMap<DataEntities.Entities.DateConfigurationItem, DateConfigurationItemContract>()
                .ForMember(dest => dest.Value, opts => opts.MapFrom(src => src.DateValue))
                .IncludeBase<DataEntities.Entities.ConfigurationItem, ConfigurationItemContract>();

            // Value is written back into DateValue, with the base members handled through
            // IncludeBase.
            CreateMap<DateConfigurationItemContract, DateConfigurationItem>()
                .ForMember(dest => dest.DateValue, opts => opts.MapFrom(src => src.Value))
                .IncludeBase<ConfigurationItemContract, DataEntities.Entities.ConfigurationItem>();
        }
    }
}
