/*
 * Registers the method provider, the download and manual sessions, the simulation manager and the
 * download-session event subject with Autofac, each as a single instance per container.
 */
using Autofac;
using Brimerel.Xcalibur.Common.Models.GhMethodDownload.Events;
using Brimerel.Xcalibur.Service.Module.GatesheadMethod.MethodManual;
using Brimerel.Xcalibur.Service.Module.GatesheadMethod.Simulate;
using Brimerel.Xcalibur.Service.Utilities;

namespace Brimerel.Xcalibur.Service.Module.GatesheadMethod
{
    public class Module : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // AsSelf is needed because both sessions take the concrete provider to call
            // MatchLatestTemplates, which the interface lacks; both registrations share one
            // instance.
            builder.RegisterType<InstrumentMethodProvider>().AsSelf().As<IInstrumentMethodProvider>().SingleInstance();
            // A single instance keeps the last session and the demo setting for every caller.
            builder.RegisterType<MethodDownloadSession>().As<IMethodDownloadSession>().SingleInstance();
            builder.RegisterType<MethodManualSession>().As<IMethodManualSession>().SingleInstance();
            builder.RegisterType<SimulationManager>().AsSelf().SingleInstance();
            builder.RegisterType<SubjectWrapper<GhMethodDownloadSessionEventArgsBase>>()
                .As<ISubjectWrapper<GhMethodDownloadSessionEventArgsBase>>().SingleInstance();
        }
    }
}
