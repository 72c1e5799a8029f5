/*
 * Lowercase severity names for notifications, exposed as read-only properties that return constant
 * strings.
 */
namespace IXREMEX.ManagementService.Core.DataManagers.Model.Alarm
{
    public static class NotificationType
    {
        public static string Success => "success";
        public static string Info => "info";
        public static string Warning => "warning";
        public static string Danger => "danger";
    }
}
