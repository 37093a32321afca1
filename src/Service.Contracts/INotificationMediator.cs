namespace Brimerel.Xcalibur.Service.Contracts
{
    /// <summary>
    /// Relays the service's events to the hub's clients.
    /// </summary>
    public interface INotificationMediator
    {
    }
}
