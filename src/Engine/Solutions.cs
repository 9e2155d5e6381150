/*
 * Reads and writes solution files and keeps the currently loaded solution.
 * SolutionXmlSerializationService maps Solution to and from XML through one static XmlSerializer
 * and can export the XML schema. SolutionProvider loads a file through it, records the file's full
 * path as SaveLocation, and saves back to that same path. Builder and other services read the
 * loaded Solution from the provider, so a load must succeed before they run; CloseSolution clears
 * it again.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using NationalInstruments.PackageBuilder.Engine.Models;

namespace NationalInstruments.PackageBuilder.Engine
{
    public interface ISolutionXmlSerializationService
    {
        Solution Deserialize(string path);
        void Serialize(Solution solution, string path);
        void ExportSchema(string path);
    }

    public sealed class SolutionXmlSerializationService : ISolutionXmlSerializationService
    {
        /// <summary>
        /// Static, so the serializer for Solution is built once and shared by every instance.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Solution));
        private readonly IFileSystemAccessor _fileSystemAccessor;

        public SolutionXmlSerializationService(IFileSystemAccessor fileSystemAccessor) => _fileSystemAccessor = fileSystemAccessor;

        public Solution Deserialize(string path)
        {
            using (var stream = _fileSystemAccessor.OpenRead(path))
            {
                // XmlSerializer reports malformed XML as InvalidOperationException, which is not
                // caught here and reaches the caller.
                return (Solution)Serializer.Deserialize(stream);
            }
        }

        public void Serialize(Solution solution, string path)
        {
            using (var stream = _fileSystemAccessor.Create(path))
            {
                // An empty namespace set stops the serializer from adding xsi and xsd namespace
                // declarations to the root element.
                Serializer.Serialize(stream, solution, new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty }));
            }
        }

        public void ExportSchema(string path)
        {
            var schemas = new XmlSchemas();
            // The schema is built from the same XML attributes the serializer uses, and the first
            // schema produced is written.
            new XmlSchemaExporter(schemas).ExportTypeMapping(new XmlReflectionImporter().ImportTypeMapping(typeof(Solution)));
            using (var stream = _fileSystemAccessor.Create(path))
            {
                schemas[0].Write(stream);
            }
        }
    }

    public interface ISolutionProvider
    {
        Solution Solution { get; }
        Task<ExitCode> TryLoadSolutionAsync(string path, bool reload);
        bool TrySaveSolution(out string savedPath, out Exception exception);
        void CloseSolution();
    }

    public sealed class SolutionProvider : ISolutionProvider
    {
        private readonly ISolutionXmlSerializationService _solutionXmlSerializationService;
        private readonly ILogger _logger;

        public SolutionProvider(ISolutionXmlSerializationService solutionXmlSerializationService, ILogger logger)
        {
            _solutionXmlSerializationService = solutionXmlSerializationService;
            _logger = logger;
        }

        public Solution Solution { get; private set; }

        public Task<ExitCode> TryLoadSolutionAsync(string path, bool reload)
        {
            try
            {
                // Solution is assigned only after Deserialize succeeds, so a failed load keeps
                // whatever solution was loaded before.
                var solution = _solutionXmlSerializationService.Deserialize(path);
                // SaveLocation is stored as an absolute path, so path resolution and later saves
                // do not depend on the working directory.
                solution.SaveLocation = Path.GetFullPath(path);
                Solution = solution;
            }
            catch (Exception e)
            {
                // Any exception is caught. GetBaseException reaches the innermost cause, such as
                // the XML error beneath the serializer's InvalidOperationException.
                _logger.Error($"The solution {path} could not be opened: {e.GetBaseException().Message}", Operation.Solution, Duration.Start, e);
                return Task.FromResult(ExitCode.SolutionLoadError);
            }
            // A reload that succeeds is not logged; failures are logged either way.
            if (!reload)
            {
                _logger.Info($"Opened the solution {Solution.SaveLocation}", Operation.Solution, Duration.End);
            }
            return Task.FromResult(ExitCode.Success);
        }

        public bool TrySaveSolution(out string savedPath, out Exception exception)
        {
            // This needs a loaded solution. It always saves to the path the solution was loaded
            // from, and reports that path through savedPath even on failure.
            savedPath = Solution.SaveLocation;
            exception = null;
            try
            {
                _solutionXmlSerializationService.Serialize(Solution, savedPath);
                _logger.Info($"Saved the solution {savedPath}", Operation.Solution, Duration.End);
                return true;
            }
            catch (Exception e) when (e.IO() || e is InvalidOperationException)
            {
                // Only IO, access and InvalidOperationException, which the serializer throws, are
                // caught. The exception is returned as well as logged so the caller can report it.
                exception = e;
                _logger.Error($"The solution {savedPath} could not be saved: {e.Message}", Operation.Solution, Duration.End, e);
                return false;
            }
        }

        /// <summary>
        /// Services that read Solution after this find null until the next successful load.
        /// </summary>
        public void CloseSolution() => Solution = null;
    }
}
