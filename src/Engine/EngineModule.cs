/*
 * Registers the engine's services with an Autofac container. Logger and SolutionProvider are
 * single instances, so the log writer and the loaded solution are shared by every service that
 * resolves them. The other types get a new instance each time they are resolved, with their
 * constructor dependencies taken from the same container.
 */
using Autofac;
using NationalInstruments.PackageBuilder.Engine.Models;

namespace NationalInstruments.PackageBuilder.Engine
{
    public class EngineModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Logger>().As<ILogger>().SingleInstance();
            builder.RegisterType<SolutionProvider>().As<ISolutionProvider>().SingleInstance();
            builder.RegisterType<FileSystemAccessor>().As<IFileSystemAccessor>();
            builder.RegisterType<DirectoryManager>().As<IDirectoryManager>();
            builder.RegisterType<InternalLogPathProvider>().As<IInternalLogPathProvider>();
            builder.RegisterType<SolutionXmlSerializationService>().As<ISolutionXmlSerializationService>();
            builder.RegisterType<PackageManagerWrapper>().As<IPackageManagerWrapper<IPackage, IFeed>>();
            builder.RegisterType<Builder>().As<IBuilder>();
            builder.RegisterType<PluginManager>().As<IPluginManager>();
        }
    }
}
