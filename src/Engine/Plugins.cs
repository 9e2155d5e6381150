/*
 * Loads plugins from a Plugins folder beside the engine assembly using MEF, and gathers the
 * command line options they add. PluginCompositionContainer scans the folder once when constructed
 * and exposes the exported Autofac modules and IPlugin instances. PluginManager then asks each
 * plugin in turn to add its CommandLineParameter entries to a collection the caller passes in.
 * Arguments.AddOptions can append that collection to the option set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Autofac.Core;
using NationalInstruments.PackageBuilder.Mono.Options;

namespace NationalInstruments.PackageBuilder.Engine
{
    /// <summary>A command line option that a plugin adds, run in the first stage. A prototype "name=" takes a value.</summary>
    public sealed class CommandLineParameter : Option
    {
        public CommandLineParameter(string prototype, string description, Action<string> callback) : base(prototype, description, callback) { }
    }

    /// <summary>The contract a plugin exports with MEF ([Export(typeof(IPlugin))]).</summary>
    public interface IPlugin
    {
        void GetCommandLineParameters(ICollection<CommandLineParameter> commandLineParameters);
    }

    public interface IPluginCompositionContainer
    {
        IEnumerable<IModule> PluginModules { get; }
        IEnumerable<IPlugin> Plugins { get; }
    }

    public sealed class PluginCompositionContainer : IPluginCompositionContainer
    {
        public PluginCompositionContainer()
        {
            var fileSystemAccessor = new FileSystemAccessor();
            var pluginsDirectory = fileSystemAccessor.PathCombine(fileSystemAccessor.GetAssemblyDirectory(), "Plugins");
            // Property initializers run before this body, so without the folder both properties
            // stay empty and having no plugins is a normal case.
            if (fileSystemAccessor.DirectoryExists(pluginsDirectory))
            {
                // DirectoryCatalog loads the assemblies in the folder; only exports of IModule and
                // IPlugin are read from it.
                var container = new CompositionContainer(new DirectoryCatalog(pluginsDirectory));
                PluginModules = container.GetExportedValues<IModule>();
                Plugins = container.GetExportedValues<IPlugin>();
            }
        }

        public IEnumerable<IModule> PluginModules { get; } = Enumerable.Empty<IModule>();
        public IEnumerable<IPlugin> Plugins { get; } = Enumerable.Empty<IPlugin>();
    }

    public interface IPluginManager
    {
        void GetCommandLineParameters(ICollection<CommandLineParameter> commandLineParameters);
    }

    public sealed class PluginManager : IPluginManager
    {
        private readonly IPluginCompositionContainer _pluginCompositionContainer;

        public PluginManager(IPluginCompositionContainer pluginCompositionContainer) => _pluginCompositionContainer = pluginCompositionContainer;

        public void GetCommandLineParameters(ICollection<CommandLineParameter> commandLineParameters)
        {
            // Plugins are asked in the order the container returns them, and each may add any
            // number of parameters to the shared collection.
            foreach (var plugin in _pluginCompositionContainer.Plugins)
            {
                plugin.GetCommandLineParameters(commandLineParameters);
            }
        }
    }
}
