/*
 * Registers the card service as one shared instance under both its interfaces, plus one shared
 * card event stream, so every resolver publishes to and observes the same card events.
 */
using Autofac;
using Brimerel.Xcalibur.Common.Models.GhCard.Events;
using Brimerel.Xcalibur.Service.Module.ViExtension.Clients;
using Brimerel.Xcalibur.Service.Utilities;

namespace Brimerel.Xcalibur.Service.Module.ViExtension
{
    public class Module : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<GhCardsInfo>().As<IGhCardsInfo>().As<IViExtensionProvider>().SingleInstance();
            builder.RegisterType<SubjectWrapper<GhCardEventArgsBase>>()
                .As<ISubjectWrapper<GhCardEventArgsBase>>().SingleInstance();
        }
    }
}
