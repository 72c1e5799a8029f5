/*
 * Lists run states with fixed values. NotAvailable, Stopped and Running take zero to two, and
 * Stopping, Starting and Restarting take three to five. NotAvailable is the default.
 */
using System.Runtime.Serialization;

namespace IXREMEX.ManagementService.Contracts.DataContracts
{
    [DataContract]
    public enum ServiceStatusTypeDataContract
    {
        [EnumMember]
        NotAvailable = 0,

        [EnumMember]
        Stopped = 1,

        [EnumMember]
        Running = 2,

        [EnumMember]
        Stopping = 3,

        [EnumMember]
        Starting = 4,

        [EnumMember]
        Restarting = 5
    }
}
