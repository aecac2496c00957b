// Stand-in for the ProjectManagerNet library: the application schema, read from its XML file,
// and the report, alternate-text and attribute-map configuration it holds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration
{
    /// <summary>
    /// The configuration of one application schema; there is one instance per full path.
    /// </summary>
    public class ConfigConnection
    {
        private static readonly Dictionary<string, ConfigConnection> _connections = new Dictionary<string, ConfigConnection>();

        private readonly XElement _schema;

        public static ConfigConnection GetConfigConnection(string appSchemaPath)
        {
            string fullPath = Path.GetFullPath(appSchemaPath);
            ConfigConnection connection;
            if (!_connections.TryGetValue(fullPath, out connection))
            {
                connection = new ConfigConnection(fullPath);
                _connections[fullPath] = connection;
            }

            return connection;
        }

        private ConfigConnection(string fullPath)
        {
            _schema = XDocument.Load(fullPath).Root;
            Schemas = new List<ConfigurationSchema> { new ConfigurationSchema(fullPath) }.AsReadOnly();
            Version = (int?)_schema.Attribute("Version") ?? 0;
            RootSection = new StyleConfigurationSection(_schema, "");
            ATextDefaults = new ConfigurationLookup<int, ConfigurationATextDefault>(
                _schema.Elements("ATextDefault").Select(x => new ConfigurationATextDefault(x)),
                (atextDefault, id) => atextDefault.IsogenTextID == id);
            ReportDefinitions = new ConfigurationLookup<string, ConfigurationSupplementaryReportDefinition>(
                _schema.Elements("ReportDefinition").Select(x => new ConfigurationSupplementaryReportDefinition(x)),
                (definition, name) => string.Equals(definition.Name, name, StringComparison.OrdinalIgnoreCase));
            SupplementaryReportFiles = new ConfigurationLookup<string, ConfigurationSupplementaryFile>(
                _schema.Elements("SupplementaryFile").Select(x => new ConfigurationSupplementaryFile(x)),
                (file, flsName) => string.Equals(file.FlsName, flsName, StringComparison.OrdinalIgnoreCase));
            AttMapValidations = _schema.Elements("AttMapValidation").Select(x => new ConfigurationAttMapValidation(x)).ToList();
        }

        public IList<ConfigurationSchema> Schemas { get; private set; }

        public ConfigurationLookup<int, ConfigurationATextDefault> ATextDefaults { get; private set; }

        public ConfigurationLookup<string, ConfigurationSupplementaryReportDefinition> ReportDefinitions { get; private set; }

        public ConfigurationLookup<string, ConfigurationSupplementaryFile> SupplementaryReportFiles { get; private set; }

        public IEnumerable<ConfigurationAttMapValidation> AttMapValidations { get; private set; }

        /// <summary>
        /// The schema's Version; a style file written below it is migrated.
        /// </summary>
        internal int Version { get; private set; }

        internal StyleConfigurationSection RootSection { get; private set; }

        /// <summary>
        /// The Map elements of the attribute map for a context; none where the schema has no such map.
        /// </summary>
        internal IEnumerable<XElement> AttributeMapEntries(string context)
        {
            return _schema.Elements("AttributeMap").Where(x => (string)x.Attribute("Context") == context).Elements("Map");
        }
    }

    /// <summary>
    /// One schema file of a connection.
    /// </summary>
    public class ConfigurationSchema
    {
        internal ConfigurationSchema(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; private set; }
    }

    /// <summary>
    /// Configuration entries looked up by a key; a key that matches none gives null.
    /// </summary>
    public class ConfigurationLookup<TKey, T> : IEnumerable<T> where T : class
    {
        private readonly List<T> _items;
        private readonly Func<T, TKey, bool> _matches;

        internal ConfigurationLookup(IEnumerable<T> items, Func<T, TKey, bool> matches)
        {
            _items = items.ToList();
            _matches = matches;
        }

        public T this[TKey key]
        {
            get { return _items.FirstOrDefault(x => _matches(x, key)); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ConfigurationATextDefault
    {
        internal ConfigurationATextDefault(XElement element)
        {
            IsogenTextID = (int?)element.Attribute("IsogenTextID") ?? 0;
            DisplayName = (string)element.Attribute("DisplayName");
            Description = (string)element.Attribute("Description");
            DefaultText = (string)element.Attribute("DefaultText");
            SupportsSubstitution = (bool?)element.Attribute("SupportsSubstitution") ?? false;
            SubstitutionSource = (string)element.Attribute("SubstitutionSource");
            SupportsNewLine = (bool?)element.Attribute("SupportsNewLine") ?? false;
            Deprecated = (bool?)element.Attribute("Deprecated") ?? false;
        }

        public int IsogenTextID { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }
        public string DefaultText { get; private set; }
        public bool SupportsSubstitution { get; private set; }
        public string SubstitutionSource { get; private set; }
        public bool SupportsNewLine { get; private set; }
        public bool Deprecated { get; private set; }
    }

    public class ConfigurationReportDefinition
    {
        internal ConfigurationReportDefinition(XElement element)
        {
            Name = (string)element.Attribute("Name");
            DisplayName = (string)element.Attribute("DisplayName");
            PMObject = (string)element.Attribute("PMObject");
            AppendReportType = (string)element.Attribute("AppendReportType");
            OverwriteReportType = (string)element.Attribute("OverwriteReportType");
            AttributesSource = (string)element.Attribute("AttributesSource");
        }

        public string Name { get; private set; }
        public string DisplayName { get; private set; }

        /// <summary>
        /// Dotted path of the report's settings.
        /// </summary>
        public string PMObject { get; private set; }
        public string AppendReportType { get; private set; }
        public string OverwriteReportType { get; private set; }
        public string AttributesSource { get; private set; }
    }

    public class ConfigurationSupplementaryReportDefinition : ConfigurationReportDefinition
    {
        internal ConfigurationSupplementaryReportDefinition(XElement element)
            : base(element)
        {
        }
    }

    public class ConfigurationSupplementaryFile
    {
        internal ConfigurationSupplementaryFile(XElement element)
        {
            FlsName = (string)element.Attribute("FlsName");
            PMObject = (string)element.Attribute("PMObject");
        }

        /// <summary>
        /// The file type, the value a report entry's FileType holds.
        /// </summary>
        public string FlsName { get; private set; }

        /// <summary>
        /// Dotted path of the section that holds the file's Enabled, Append and Path.
        /// </summary>
        public string PMObject { get; private set; }
    }

    public class ConfigurationAttMapValidation
    {
        private readonly string[] _sources;

        internal ConfigurationAttMapValidation(XElement element)
        {
            _sources = ((string)element.Attribute("Sources") ?? "").Split(';');
        }

        public bool ContainsSource(string source)
        {
            return _sources.Contains(source, StringComparer.OrdinalIgnoreCase);
        }
    }
}
