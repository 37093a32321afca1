/*
 * Registers MethodStore by its own type as one shared instance, so its single lock covers all
 * access to the method files.
 */
using Autofac;

namespace Brimerel.Xcalibur.Service.DataAccess
{
    public class Module : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<MethodStore>().AsSelf().SingleInstance();
        }
    }
}
