namespace Brimerel.Xcalibur.Service.Module.ViExtension.Clients
{
    /// <summary>
    /// The provider of the instrument's extensions; the cards are its one extension.
    /// </summary>
    public interface IViExtensionProvider
    {
    }
}
