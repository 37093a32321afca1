/*
 * Registers the two workflow steps with Autofac; each resolve builds a new instance with its
 * dependencies injected.
 */
using Autofac;

namespace Brimerel.Xcalibur.Service.ActionLibrary
{
    public class Module : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ExperimentStartStep>();
            builder.RegisterType<ExperimentEndStep>();
        }
    }
}
