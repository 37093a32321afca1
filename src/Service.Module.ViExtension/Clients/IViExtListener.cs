namespace Brimerel.Xcalibur.Service.Module.ViExtension.Clients
{
    /// <summary>
    /// A listener to the instrument's extensions; none is registered.
    /// </summary>
    public interface IViExtListener
    {
    }
}
