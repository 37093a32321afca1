/*
 * Process entry point. It strips the standalone and console-logging switches from the arguments,
 * then builds a Kestrel web host bound to loopback that uses Autofac and Startup. It runs the host
 * in the foreground or as a Windows service. Any failure while starting is written to the event
 * log and then rethrown.
 */
namespace Brimerel.Xcalibur.Service.Host
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Net;

    using Autofac.Extensions.DependencyInjection;

    using Microsoft.AspNetCore;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Hosting.WindowsServices;
    using Microsoft.AspNetCore.Server.Kestrel.Core;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;

    [ExcludeFromCodeCoverage]
    public class Program
    {
        public static void Main(string[] args)
        {
            try
            {
                bool isStandAlone;
                // args is replaced with the remaining arguments, so the switches never reach the
                // default builder's command-line configuration.
                ParseArgsForStandalone(ref args, out isStandAlone, out var isLogToConsole);
                var webHost = CreateWebHostBuilder(args).Build();

                // With a debugger attached or the console switch given, the host runs in the
                // foreground; otherwise it runs as a Windows service.
                if (Debugger.IsAttached | isStandAlone)
                {
                    webHost.Run();
                }
                else
                {
                    webHost.RunAsService();
                }
            }
            catch (Exception e)
            {
                EventLog.WriteEntry("XcalService.Host", e.Message);
                EventLog.WriteEntry("XcalService.Host", e.StackTrace);
                // Rethrowing lets the process still fail once the message and stack trace are in
                // the event log.
                throw;
            }
        }

        public static IWebHostBuilder CreateWebHostBuilder(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .UseContentRoot(Directory.GetCurrentDirectory())
                .ConfigureServices(services => services.AddAutofac())
                .UseKestrel((options) =>
                {
                    // appsettings.json is required here, and GetValue returns 0 when Host:Port is
                    // absent.
                    var config = new ConfigurationBuilder().AddJsonFile("appsettings.json", false, true).Build();
                    options.Listen(IPAddress.Loopback, config.GetValue<int>("Host:Port"));
                }).UseStartup<Startup>();

        public static void ParseArgsForStandalone(ref string[] args, out bool isStandalone, out bool isLogToConsole)
        {
            isStandalone = false;
            isLogToConsole = false;

            if (args.Length == 0)
                return;

            var argsList = new List<string>(args);

            // Matching is by case-insensitive suffix, so "console", "-console" and "/Console" all
            // count, and "LogToConsole" is excluded because it also ends in "console". Two
            // matching arguments make SingleOrDefault throw.
            var consoleArg = argsList.SingleOrDefault(a => a.EndsWith("console", StringComparison.InvariantCultureIgnoreCase)
                && !a.EndsWith("LogToConsole", StringComparison.InvariantCultureIgnoreCase));
            if (consoleArg != null)
            {
                isStandalone = true;
                argsList.Remove(consoleArg);
            }

            var logToConsoleArg = argsList.SingleOrDefault(a => a.EndsWith("LogToConsole", StringComparison.InvariantCultureIgnoreCase));
            if (logToConsoleArg != null)
            {
                isLogToConsole = true;
                argsList.Remove(logToConsoleArg);
            }

            args = argsList.ToArray();
        }
    }
}
