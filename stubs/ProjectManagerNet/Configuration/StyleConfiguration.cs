// Stand-in for the ProjectManagerNet library: the configuration of a style's sections,
// collections and properties, and their valid values, as the application schema gives them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling;

namespace Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration
{
    public enum ValidValuesTypes { None, List, Range, DynLowerBoundRange }

    /// <summary>
    /// A configured section, collection, member or property, with the properties it holds.
    /// </summary>
    public class StyleConfigurationElement
    {
        internal StyleConfigurationElement(XElement element, string fullPath)
        {
            Name = (string)element.Attribute("Name");
            FullPath = fullPath;
            DisplayName = (string)element.Attribute("DisplayName");
            Description = (string)element.Attribute("Description");
            Helpstring = (string)element.Attribute("Helpstring");
            Visible = (bool?)element.Attribute("Visible") ?? false;
            Properties = new List<StyleConfigurationProperty>();
        }

        public string FullPath { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }
        public string Helpstring { get; private set; }
        public bool Visible { get; private set; }

        /// <summary>
        /// This element's own property of that name, or null.
        /// </summary>
        public StyleConfigurationProperty this[string shortName]
        {
            get { return Properties.FirstOrDefault(x => x.Name == shortName); }
        }

        /// <summary>
        /// The name of the element that holds this one in a style file.
        /// </summary>
        internal string Name { get; private set; }

        internal List<StyleConfigurationProperty> Properties { get; private set; }

        internal static string Combine(string path, string name)
        {
            return string.IsNullOrEmpty(path) ? name : path + "." + name;
        }

        /// <summary>
        /// Reads the Property children of an element; their paths start with propertyPath.
        /// </summary>
        internal void ReadProperties(XElement element, string propertyPath, bool isCollectionProperty)
        {
            foreach (XElement property in element.Elements("Property"))
            {
                Properties.Add(new StyleConfigurationProperty(property, propertyPath, isCollectionProperty));
            }
        }
    }

    /// <summary>
    /// A section or a collection; the root has FullPath "".
    /// </summary>
    public class StyleConfigurationSection : StyleConfigurationElement
    {
        internal StyleConfigurationSection(XElement element, string fullPath)
            : base(element, fullPath)
        {
            ReadProperties(element, fullPath, false);
            Sections = element.Elements().Where(x => x.Name == "Section" || x.Name == "Collection")
                .Select(x => new StyleConfigurationSection(x, Combine(fullPath, (string)x.Attribute("Name")))).ToList();
            Collections = new StyleConfigurationCollections(
                element.Name == "Collection" ? new StyleConfigurationCollection(element.Element("Member"), fullPath) : null);
        }

        public StyleConfigurationCollections Collections { get; private set; }

        internal List<StyleConfigurationSection> Sections { get; private set; }
    }

    public class StyleConfigurationCollections
    {
        internal StyleConfigurationCollections(StyleConfigurationCollection collection)
        {
            Collection = collection;
        }

        /// <summary>
        /// The member definition of a collection, null for a section.
        /// </summary>
        public StyleConfigurationCollection Collection { get; private set; }
    }

    /// <summary>
    /// A collection's member definition; its indexer gives the member properties.
    /// </summary>
    public class StyleConfigurationCollection : StyleConfigurationElement
    {
        internal StyleConfigurationCollection(XElement member, string collectionPath)
            : base(member, Combine(collectionPath, (string)member.Attribute("Name")))
        {
            ReadProperties(member, collectionPath, true);
        }
    }

    public class StyleConfigurationProperty : StyleConfigurationElement
    {
        public enum DataTypes { Unknown, Bool, Int, Double, String }

        private readonly StyleConfigurationValidValues _validValues;

        internal StyleConfigurationProperty(XElement element, string sectionPath, bool isCollectionProperty)
            : base(element, Combine(sectionPath, (string)element.Attribute("Name")))
        {
            string dataType = (string)element.Attribute("DataType");
            DataType = dataType != null && Enum.IsDefined(typeof(DataTypes), dataType) ? (DataTypes)Enum.Parse(typeof(DataTypes), dataType) : DataTypes.Unknown;
            UnitsType = (string)element.Attribute("UnitsType");
            IsCollectionProperty = isCollectionProperty;
            OptionSwitchNumber = (int?)element.Attribute("OptionSwitch") ?? 0;
            OptionSwitchPosition = (int?)element.Attribute("OptionSwitchPosition") ?? 0;
            OptionSwitchLength = (int?)element.Attribute("OptionSwitchLength") ?? 0;
            ReadOnly = (bool?)element.Attribute("ReadOnly") ?? false;
            _validValues = new StyleConfigurationValidValues(element.Element("ValidValues"));
        }

        public DataTypes DataType { get; private set; }
        public string UnitsType { get; private set; }
        public bool IsCollectionProperty { get; private set; }
        public int OptionSwitchNumber { get; private set; }
        public int OptionSwitchPosition { get; private set; }
        public int OptionSwitchLength { get; private set; }
        public bool ReadOnly { get; private set; }

        public StyleConfigurationValidValues ValidValues(PropertySection section)
        {
            return _validValues;
        }

        /// <summary>
        /// The .NET type of the value: string, bool, int or double.
        /// </summary>
        internal Type ValueType
        {
            get
            {
                switch (DataType)
                {
                    case DataTypes.Bool:
                        return typeof(bool);
                    case DataTypes.Int:
                        return typeof(int);
                    case DataTypes.Double:
                        return typeof(double);
                    default:
                        return typeof(string);
                }
            }
        }

        /// <summary>
        /// The value of the default-mapped valid value where there is one, else "", false, 0 or 0.0.
        /// </summary>
        internal object DefaultValue
        {
            get
            {
                ValidValue mapped = _validValues.ValidValueWithMapping(_validValues.DefaultMapping);
                if (mapped != null)
                {
                    return ConvertValue(mapped.Value);
                }

                return ValueType == typeof(string) ? "" : Activator.CreateInstance(ValueType);
            }
        }

        internal object ConvertValue(object value)
        {
            return Convert.ChangeType(value, ValueType, CultureInfo.InvariantCulture);
        }
    }

    public class StyleConfigurationValidValues : IEnumerable<ValidValue>
    {
        private readonly List<ValidValue> _values;

        internal StyleConfigurationValidValues(XElement element)
        {
            element = element ?? new XElement("ValidValues");
            string type = (string)element.Attribute("Type");
            ValueType = type != null && Enum.IsDefined(typeof(ValidValuesTypes), type) ? (ValidValuesTypes)Enum.Parse(typeof(ValidValuesTypes), type) : ValidValuesTypes.None;
            MinValue = (double?)element.Attribute("Min") ?? 0;
            MaxValue = (double?)element.Attribute("Max") ?? 0;
            DefaultMapping = (string)element.Attribute("DefaultMapping");
            _values = element.Elements("ValidValue").Select(x => new ValidValue(x)).ToList();
        }

        public int Count
        {
            get { return _values.Count; }
        }

        public ValidValuesTypes ValueType { get; private set; }
        public double MinValue { get; private set; }
        public double MaxValue { get; private set; }
        public string DefaultMapping { get; private set; }

        /// <summary>
        /// The first valid value with that mapping, else null.
        /// </summary>
        public ValidValue ValidValueWithMapping(string mapping)
        {
            return _values.FirstOrDefault(x => x.Mapping == mapping);
        }

        /// <summary>
        /// List: among the valid values, ignoring case; ranges: within MinValue..MaxValue.
        /// </summary>
        internal bool Accepts(object value)
        {
            switch (ValueType)
            {
                case ValidValuesTypes.List:
                    string text = Convert.ToString(value, CultureInfo.InvariantCulture);
                    return _values.Any(x => string.Equals(x.Value, text, StringComparison.OrdinalIgnoreCase));
                case ValidValuesTypes.Range:
                case ValidValuesTypes.DynLowerBoundRange:
                    double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    return number >= MinValue && number <= MaxValue;
                default:
                    return true;
            }
        }

        public IEnumerator<ValidValue> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ValidValue
    {
        internal ValidValue(XElement element)
        {
            Value = (string)element.Attribute("Value");
            DisplayName = (string)element.Attribute("DisplayName");
            Mapping = (string)element.Attribute("Mapping");
        }

        public string Value { get; private set; }
        public string DisplayName { get; private set; }
        public string Mapping { get; private set; }
    }
}
