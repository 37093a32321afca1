// Stand-in for Microsoft.AspNetCore.Hosting.WindowsServices, which no registry here serves.
// There is no Windows service manager on this machine, so running "as a service" runs the host.
using Microsoft.AspNetCore.Hosting;

namespace Microsoft.AspNetCore.Hosting.WindowsServices
{
    public static class WebHostWindowsServiceExtensions
    {
        public static void RunAsService(this IWebHost host)
        {
            host.Run();
        }
    }
}
