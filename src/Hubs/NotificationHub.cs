/*
 * SignalR hub that clients reach at /notificationHub. Each hub instance opens its own child
 * Autofac lifetime scope and disposes it together with the hub. On connect it writes a console
 * line, then defers to the base handling.
 */
namespace Brimerel.Xcalibur.Service.Host.Hubs
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;

    using Autofac;

    using Microsoft.AspNetCore.SignalR;

    [ExcludeFromCodeCoverage]
    public class NotificationHub : Hub
    {
        private readonly ILifetimeScope _hubLifetimeScope;

        public NotificationHub(ILifetimeScope lifetimeScope)
        {
            // The child scope belongs to this hub instance alone, and it is released in Dispose.
            _hubLifetimeScope = lifetimeScope.BeginLifetimeScope();
        }
       
        public override Task OnConnectedAsync()
        {
            Console.WriteLine("Connected");
            return base.OnConnectedAsync();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _hubLifetimeScope?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
