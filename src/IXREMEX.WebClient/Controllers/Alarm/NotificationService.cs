/*
 * SignalR hub that broadcasts to every connected client. Send pushes a message and type to the
 * client-side receive handler. ChangeLabel pushes a lowercased type and a state to changeLabel.
 */
using System;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

namespace IXREMEX.WebClient.Controllers.Alarm
{
    [HubName("NotificationService")]
    public class NotificationService : Hub
    {
        public void Send(string message, string type)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<NotificationService>();
            context.Clients.All.receive(message, type);
        }

        public void ChangeLabel(string type, string state)
        {
            var context = GlobalHost.ConnectionManager.GetHubContext<NotificationService>();
            // A type such as "Cpu" reaches clients as "cpu"; a null type throws
            // NullReferenceException before anything is sent.
            context.Clients.All.changeLabel(type.ToLower(), state);
        }
    }
}
