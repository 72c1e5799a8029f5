/*
 * Adds no fields, so only its runtime type tells it apart from other commands.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public class ConfigurationChangedCommandDataContract : CommandDataContract
    {
    }
}
