/*
 * ASP.NET Core startup that replaces the built-in container with Autofac. It wires logging from
 * logging.json, CORS, SignalR, MVC and Swagger, then starts MainWorker. The constructor hooks the
 * process-wide exception events and loads the logging section. ConfigureServices builds the
 * container, which Configure later uses to hand the logger to GlobalLogger, fill GlobalData and
 * start the worker. When the application begins stopping, MainWorker.Stop is called.
 */
namespace Brimerel.Xcalibur.Service.Host
{
    using System;
    using System.IO;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Threading.Tasks;

    using Autofac;
    using Autofac.Extensions.DependencyInjection;

    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Cors.Infrastructure;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.SignalR;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using Microsoft.OpenApi;

    using Swashbuckle.AspNetCore.Swagger;

    using Brimerel.Xcalibur.Common.Models;
    using Brimerel.Xcalibur.Service.Contracts;
    using Brimerel.Xcalibur.Service.Host.Hubs;
    using Brimerel.Xcalibur.Service.Host.Logging;

    [ExcludeFromCodeCoverage]
    public class Startup
    {
        private BootStrapper _bootStrapper;

        private MainWorker _mainWorker;
        private ILogger _logger;
        private IConfigurationSection _loggingSection;

        public Startup(IHostingEnvironment env)
        {
            // Both handlers log through _logger, which stays null until Configure runs, so
            // exceptions raised before that are not logged.
            AppDomain.CurrentDomain.UnhandledException += AppDomainUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerUnobservedTaskException;

            // logging.json is read from the assembly's folder rather than the content root, and
            // the file is required.
            var builder = new ConfigurationBuilder()
                .SetBasePath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location))
                .AddJsonFile("logging.json");

            IConfigurationRoot configRoot = builder.Build();

            // Read the logging configuration once and keep it in _loggingSection so it can be reused.
            _loggingSection = configRoot.GetSection("Logging");

            _bootStrapper = new BootStrapper();
        }

        private ILifetimeScope AutofacContainer { get; set; }

        /// <summary>
        /// Set up the autofac container to replace the built in dotnet core one
        /// </summary>
        /// <param name="services">The service collection.</param>
        /// <returns>The Autofac based service provider.</returns>
        public IServiceProvider ConfigureServices(IServiceCollection services)
        {
            services.AddMvc().AddNewtonsoftJson().SetCompatibilityVersion(CompatibilityVersion.Version_2_1);
            // Autofac resolves any array, so parameters such as string[] would bind from services.
            services.Configure<ApiBehaviorOptions>(options => options.DisableImplicitFromServicesParameters = true);
            services.AddSignalR();
            services.AddOptions();


            services.AddLogging((loggingBuilder) =>
            {
                loggingBuilder.AddConfiguration(_loggingSection);

                // Add additional logging providers as required here.
                loggingBuilder.AddConsole();
            });

            // The service listens on loopback only, so only pages served from this machine's
            // loopback addresses are its clients; pages of any other origin are refused.
            services.AddCors(options =>
                options.AddPolicy("CorsPolicy",
                    corsBuilder => {
                        corsBuilder.SetIsOriginAllowed(host => Uri.TryCreate(host, UriKind.Absolute, out var origin) && origin.IsLoopback)
                            .AllowAnyMethod()
                            .AllowAnyHeader()
                            .AllowCredentials();
                    }));
            
            services.AddSwaggerGen(c => { c.SwaggerDoc("v1", new OpenApiInfo {Title = "XcalService", Version = "v1"}); });

            var builder = new ContainerBuilder();
            // The bootstrapper adds container registrations and also adds to services, so it must
            // run before Populate copies services into the container.
            _bootStrapper.Startup(builder, services);

            builder.Populate(services);
            AutofacContainer = builder.Build();

            // Returning this provider makes the host resolve everything, controllers and hubs
            // included, from the Autofac container.
            return new AutofacServiceProvider(AutofacContainer);
        }

        public void Configure(IApplicationBuilder app, IApplicationLifetime applicationLifetime,
            ILoggerFactory loggerFactory, IConfiguration configuration)
        {
            // OnShutdown runs when the host begins stopping, before the process exits.
            applicationLifetime.ApplicationStopping.Register(OnShutdown);

            app.UseCors("CorsPolicy");
            // The file provider reads the same Logging section that the console provider was
            // configured with.
            loggerFactory.AddFile(_loggingSection);

            _logger = loggerFactory.CreateLogger<Program>();
            // The cast relies on BootStrapper registering GlobalLogger as the single-instance
            // IGlobalLogger, so every consumer receives the logger set here.
            var logger = (GlobalLogger) AutofacContainer.Resolve<IGlobalLogger>();
            logger.SetLogger(_logger);


            app.UseRouting();
            app.UseEndpoints(routes => { routes.MapHub<NotificationHub>("/notificationHub"); routes.MapControllers(); });

            app.UseSwagger();
            app.UseSwaggerUI(c => { c.SwaggerEndpoint("/swagger/v1/swagger.json", "XcalService v1"); });


            // GlobalData is registered as a single instance, so values set through this scope are
            // seen by every component that resolves it.
            var lifetimeScope = AutofacContainer.BeginLifetimeScope();

            //Configure global data
            var data = lifetimeScope.Resolve<GlobalData>();
            // This must come before Start, because MainWorker's simulation step reads
            // IsSimulationEnabled.
            ConfigureGlobalData(data, configuration);

            // Create and start the main worker
            _mainWorker = lifetimeScope.Resolve<MainWorker>();
            _mainWorker.Start();
        }


        private void ConfigureGlobalData(GlobalData data, IConfiguration configuration)
        {
            bool isSimulationEnv;
            // bool.TryParse ignores case and yields false for an unset or unparsable value: "TRUE"
            // enables simulation, "1" leaves it off.
            bool.TryParse(Environment.GetEnvironmentVariable("XCALSVC_SIMULATION_ENABLED"), out isSimulationEnv);

            data.IsSimulationEnabled = isSimulationEnv;
        }

        private void TaskSchedulerUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            LogCriticalException("Unobserved task exception", e.Exception);
        }

        private void AppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, so that case is logged as an error with
            // the raw arguments instead of as critical.
            if (!(e.ExceptionObject is Exception exception))
                _logger?.LogError($"Unknown appdomian exception : sender = {sender}, exception arguments = {e}");
            else
                LogCriticalException("Unknown appdomian exception", exception);
        }

        private void LogCriticalException(string message, Exception ex)
        {
            _logger?.LogCritical(ex, message);
        }

        private void OnShutdown()
        {
            // Stop needs Configure to have set _mainWorker; it logs, then disposes the worker's
            // scope.
            _mainWorker.Stop();
        }
    }
}
