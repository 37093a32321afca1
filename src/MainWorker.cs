namespace Brimerel.Xcalibur.Service.Host
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Autofac;
    using Microsoft.Extensions.Logging;
    using Contracts;
    using Contracts.Acquisition;
    using Contracts.Auditing;
    using Contracts.Queue;
    using Contracts.Workflow;
    using Common.Models;
    using Module.GatesheadMethod.Simulate;
    using Module.ViExtension.Clients;

    /// <summary>
    ///     Class which contains the logic for starting and stopping all the xcalservice objects.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MainWorker
    {
        /// <summary>
        ///     The lifetime scope object
        /// </summary>
        private readonly ILifetimeScope _scope;

        /// <summary>
        ///     Initializes a new instance of the <see cref="MainWorker" /> class.
        /// </summary>
        /// <param name="scope">The scope.</param>
        public MainWorker(ILifetimeScope scope)
        {
            // Disposed in Stop, which releases every component this scope owns.
            this._scope = scope;
        }

        /// <summary>
        ///     Starts this instance.
        /// </summary>
        public void Start()
        {
            var jobProcessEngine = this._scope.Resolve<IJobProcessEngine>();
            jobProcessEngine.Init();

            // The "as IStartable" casts mean an implementation that is not IStartable is still
            // constructed but is not started.
            var notificationMediator = this._scope.Resolve<INotificationMediator>() as IStartable;
            notificationMediator?.Start();

            var startableAcquisitionController = this._scope.Resolve<IAcquisitionController>() as IStartable;
            startableAcquisitionController?.Start();

            var startableViExtensionProvider = this._scope.Resolve<IViExtensionProvider>() as IStartable;
            startableViExtensionProvider?.Start();

            var auditTrailManager = this._scope.Resolve<IAuditTrailManager>();
            auditTrailManager?.Initialize();

            // ReSharper disable once UnusedVariable
            var viListeners = this._scope.Resolve<System.Collections.Generic.IEnumerable<IViExtListener>>();

            // ReSharper disable once UnusedVariable
            var actionQueueManager = this._scope.Resolve<IActionQueueManager>();

            // Needs GlobalData.IsSimulationEnabled, which Startup.ConfigureGlobalData sets before
            // calling Start.
            this.InitializeSimulation();

            var runHost = this._scope.Resolve<IWorkflowRunHost>() as IStartable;
            runHost?.Start();

            var logger = this._scope.Resolve<IGlobalLogger>();
            logger?.GetLogger().LogInformation("XcalService started");
        }

        private void InitializeSimulation()
        {
            var data = this._scope.Resolve<GlobalData>();

            // we are in simulation mode
            if (data.IsSimulationEnabled)
            {
                // Resolved only for its construction. In non-simulation mode no SimulationManager
                // is created.
                var _ = this._scope.Resolve<SimulationManager>();
            }
        }

        /// <summary>
        ///     Stops this instance.
        /// </summary>
        public void Stop()
        {
            var logger = this._scope.Resolve<IGlobalLogger>();
            logger?.GetLogger().LogInformation("XcalService stop called");


            // After this, nothing more can be resolved through this worker, so Start cannot be
            // called again.
            this._scope.Dispose();
            Console.WriteLine(@"XcalService stopped");
        }
    }
}
