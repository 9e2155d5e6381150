/*
 * Defines the solution model that XmlSerializer reads from and writes to solution files, plus the
 * read-only interfaces the builder works against. A solution holds distribution groups of
 * packages, and feeds, and a feed refers to its group by name. List items are written as repeated
 * elements with no wrapper element and scalar values as attributes. SaveLocation and Distributions
 * are left out of the file.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace NationalInstruments.PackageBuilder.Engine.Models
{
    public enum AutoIncrementVersion
    {
        None,
        Build
    }

    public enum BuildStatus
    {
        NotBuilt,
        Built,
        Failed
    }

    public interface IDistributionGroup
    {
        string Name { get; }
        string OutputDirectory { get; }
        IEnumerable<IPackage> Distributions { get; }
    }

    public interface IPackage
    {
        string Name { get; }
        string Version { get; set; }
        AutoIncrementVersion AutoIncrementVersion { get; }
        BuildStatus BuildStatus { get; set; }
        string Source { get; }
    }

    public interface IFeed
    {
        string Name { get; }
        string Path { get; }
        string DistributionGroup { get; }
    }

    public class Solution
    {
        [XmlElement("DistributionGroup")]
        public List<DistributionGroup> DistributionGroups { get; set; } = new List<DistributionGroup>();

        [XmlElement("Feed")]
        public List<Feed> Feeds { get; set; } = new List<Feed>();

        [XmlIgnore]
        public string SaveLocation { get; set; }

        /// <summary>
        /// Flattens the packages of all groups in group order, and is recomputed on every
        /// enumeration.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<IPackage> Distributions => DistributionGroups.SelectMany(group => group.Distributions);
    }

    public class DistributionGroup : IDistributionGroup
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string OutputDirectory { get; set; }

        [XmlElement("Package")]
        public List<Package> Distributions { get; set; } = new List<Package>();

        /// <summary>
        /// The explicit implementation lets the serializer see the concrete List while the builder
        /// sees IEnumerable&lt;IPackage&gt;.
        /// </summary>
        IEnumerable<IPackage> IDistributionGroup.Distributions => Distributions;
    }

    public class Package : IPackage
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Version { get; set; }
        [XmlAttribute] public AutoIncrementVersion AutoIncrementVersion { get; set; }
        /// <summary>
        /// BuildStatus is an attribute as well, so a save writes each package's last status into
        /// the file; enum values are written by name.
        /// </summary>
        [XmlAttribute] public BuildStatus BuildStatus { get; set; }
        [XmlAttribute] public string Source { get; set; }
    }

    public class Feed : IFeed
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Path { get; set; }
        [XmlAttribute] public string DistributionGroup { get; set; }
    }
}
