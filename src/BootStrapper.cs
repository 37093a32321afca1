namespace Brimerel.Xcalibur.Service.Host
{
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Reflection;

    using Autofac;
    using Autofac.Core;

    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.DependencyInjection;

    using Brimerel.Xcalibur.Common.Models;
    using Brimerel.Xcalibur.Service.Contracts;
    using Brimerel.Xcalibur.Service.Host.Hubs;
    using Brimerel.Xcalibur.Service.Host.Logging;

    /// <summary>
    ///     A class used to register autofac modules into the container builder context.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class BootStrapper : System.IDisposable
    {
        /// <summary>
        ///     Registers the specified module collections.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="services">The service collection.</param>
        public void Startup(ContainerBuilder builder, IServiceCollection services)
        {
            // register host specific implementations
            builder.RegisterType<GlobalData>().AsSelf().SingleInstance();
            // SingleInstance components get their dependencies from the root scope, so the
            // ILifetimeScope injected into MainWorker is the container itself. MainWorker.Stop
            // disposes it.
            builder.RegisterType<MainWorker>().AsSelf().SingleInstance();
            builder.RegisterType<GlobalLogger>().As<IGlobalLogger>().SingleInstance();
            builder.RegisterType<NotificationMediator>().As<INotificationMediator>().SingleInstance();
            services.AddMvc().SetCompatibilityVersion(CompatibilityVersion.Version_2_2);
            services.AddLogging();

            // register all other modules
            builder.RegisterModule(new Brimerel.Xcalibur.Service.Module.Queue.Module());
            builder.RegisterModule(new Brimerel.Xcalibur.Service.Module.Acquisition.Module());
            builder.RegisterModule(new Brimerel.Xcalibur.Service.Module.DataProcess.Module());
            builder.RegisterModule(new Brimerel.Xcalibur.Service.Module.Instrument.Module());
            builder.RegisterModule(new Brimerel.Xcalibur.Service.ActionLibrary.Module());
            builder.RegisterModule(new Brimerel.Xcalibur.Service.DataAccess.Module());
            builder.RegisterModule(new Brimerel.Xcalibur.Service.Auditing.Module());
            builder.RegisterModule(new Brimerel.Xcalibur.Service.Module.ViExtension.Module());
            builder.RegisterModule(new Brimerel.Xcalibur.Service.Module.GatesheadMethod.Module());
            // This module gets the service collection, so anything it adds there is picked up by
            // builder.Populate(services) in Startup, which runs after this method.
            builder.RegisterModule(new Brimerel.Xcalibur.Service.Module.Workflow.Module(services));


            // Registering modules after the fact (using Autofac RegisterAssemblyModules) doesn't currently work with .net core entry points.
            // Instead, we search for the paths where assemblies should be and manually load module assemblies.
            var currentAssemblyLocation =
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Resolved against the folder of the executing assembly, not the current directory, so
            // the same folder is used whatever directory the process starts in.
            string modulesFolder = Path.Combine(currentAssemblyLocation, "Modules");

            // With no Modules folder, only the modules registered above are present.
            if (Directory.Exists(modulesFolder))
            {
                var devices = Directory.GetDirectories(modulesFolder);

                // Only subfolders are scanned. A DLL placed directly in Modules is never loaded.
                foreach (var device in devices)
                {
                    // The pattern is searched in the whole subtree, so a nested folder under a
                    // device folder is scanned too.
                    var files = Directory.GetFiles(device, "*.Module.*.dll", SearchOption.AllDirectories);
                    foreach (var file in files)
                    {
                        // A file that cannot be loaded throws here and aborts ConfigureServices,
                        // so the host does not start.
                        Assembly assembly = Assembly.LoadFile(file);
                        // Registers every Autofac module type defined in the loaded assembly.
                        builder.RegisterAssemblyModules(assembly);
                    }
                }
            }
        }

        /// <summary>
        ///     Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
