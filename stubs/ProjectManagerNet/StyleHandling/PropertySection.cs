// Stand-in for the ProjectManagerNet library: a style's sections, collections and collection
// members, holding the values that are read from and written to the style file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration;

namespace Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling
{
    /// <summary>
    /// A section of a style: its property values and its child sections and collections. Its
    /// style properties are its component properties.
    /// </summary>
    public class PropertySection : INotifyPropertyChanged, ICustomTypeDescriptor
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, PropertySection> _sections = new Dictionary<string, PropertySection>();

        internal PropertySection(Style style, StyleConfigurationElement configuration, string path, XElement values)
        {
            Style = style;
            Configuration = configuration;
            Path = path;
            foreach (StyleConfigurationProperty property in configuration.Properties)
            {
                XAttribute value = values == null ? null : values.Attribute(property.Name);
                _values[property.Name] = value == null ? property.DefaultValue : property.ConvertValue(value.Value);
            }

            var section = configuration as StyleConfigurationSection;
            if (section != null)
            {
                foreach (StyleConfigurationSection child in section.Sections)
                {
                    string childPath = StyleConfigurationElement.Combine(path, child.Name);
                    XElement childValues = values == null ? null : values.Element(child.Name);
                    _sections[child.Name] = child.Collections.Collection == null
                        ? new PropertySection(style, child, childPath, childValues)
                        : new PropertyCollection(style, child, childPath, childValues);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A section's StyleConfigurationSection, a member's StyleConfigurationCollection.
        /// </summary>
        public StyleConfigurationElement Configuration { get; private set; }

        /// <summary>
        /// The dotted path; a member's is "collection path[index]", the root's "".
        /// </summary>
        public string Path { get; internal set; }

        internal Style Style { get; private set; }

        /// <summary>
        /// Get: the property's value typed by its DataType, or the child section or collection of
        /// that name; a dotted name walks down; an unknown name gives null. Set: converts and
        /// stores the value, raising the changes when it differs.
        /// </summary>
        public object this[string name]
        {
            get
            {
                int dot = name.IndexOf('.');
                if (dot >= 0)
                {
                    var child = this[name.Substring(0, dot)] as PropertySection;
                    return child == null ? null : child[name.Substring(dot + 1)];
                }

                object value;
                if (_values.TryGetValue(name, out value))
                {
                    return value;
                }

                PropertySection section;
                return _sections.TryGetValue(name, out section) ? section : null;
            }
            set
            {
                StyleConfigurationProperty property = Configuration[name];
                if (property == null || property.ReadOnly || value == null)
                {
                    throw new ProjectManagerException("Cannot set \"" + name + "\" of \"" + Path + "\"");
                }

                object converted;
                try
                {
                    converted = property.ConvertValue(value);
                }
                catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
                {
                    throw new ProjectManagerException("\"" + value + "\" is no value of \"" + property.FullPath + "\"", e);
                }

                object previous = _values[name];
                if (!converted.Equals(previous))
                {
                    _values[name] = converted;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(name));
                    }

                    Style.OnPropertySet(this, property, Convert.ToString(previous, CultureInfo.InvariantCulture));
                }
            }
        }

        public StyleConfigurationValidValues ValidValues(string name)
        {
            return Configuration[name].ValidValues(this);
        }

        /// <summary>
        /// The value as text with environment variables (%NAME%) expanded.
        /// </summary>
        public string GetExpandedPropertyValue(string name)
        {
            return Environment.ExpandEnvironmentVariables(Convert.ToString(this[name], CultureInfo.InvariantCulture));
        }

        internal virtual bool IsValid()
        {
            return Configuration.Properties.All(x => x.ValidValues(this).Accepts(_values[x.Name])) && _sections.Values.All(x => x.IsValid());
        }

        /// <summary>
        /// Writes the values as attributes, and each child section as an element of its name.
        /// </summary>
        internal virtual void WriteTo(XElement element)
        {
            foreach (KeyValuePair<string, object> value in _values)
            {
                element.SetAttributeValue(value.Key, Convert.ToString(value.Value, CultureInfo.InvariantCulture));
            }

            foreach (PropertySection section in _sections.Values)
            {
                var child = new XElement(section.Configuration.Name);
                section.WriteTo(child);
                element.Add(child);
            }
        }

        #region ICustomTypeDescriptor: one component property per configured property

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return new PropertyDescriptorCollection(Configuration.Properties.Select(x => new SectionPropertyDescriptor(x)).ToArray());
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            return ((ICustomTypeDescriptor)this).GetProperties();
        }

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        /// <summary>
        /// A style property, typed by its DataType, read and written through the indexer.
        /// </summary>
        private class SectionPropertyDescriptor : PropertyDescriptor
        {
            private readonly StyleConfigurationProperty _property;

            public SectionPropertyDescriptor(StyleConfigurationProperty property)
                : base(property.Name, null)
            {
                _property = property;
            }

            public override Type ComponentType
            {
                get { return typeof(PropertySection); }
            }

            public override bool IsReadOnly
            {
                get { return _property.ReadOnly; }
            }

            public override Type PropertyType
            {
                get { return _property.ValueType; }
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override void ResetValue(object component)
            {
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }

            public override object GetValue(object component)
            {
                return ((PropertySection)component)[Name];
            }

            public override void SetValue(object component, object value)
            {
                ((PropertySection)component)[Name] = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// A collection: its own properties and its members.
    /// </summary>
    public class PropertyCollection : PropertySection, IEnumerable<PropertyCollectionMember>, INotifyCollectionChanged
    {
        private readonly List<PropertyCollectionMember> _members = new List<PropertyCollectionMember>();

        internal PropertyCollection(Style style, StyleConfigurationSection configuration, string path, XElement values)
            : base(style, configuration, path, values)
        {
            if (values != null)
            {
                foreach (XElement member in values.Elements(MemberConfiguration.Name))
                {
                    _members.Add(new PropertyCollectionMember(style, MemberConfiguration, this, _members.Count, member));
                }
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public PropertyCollectionMember this[int index]
        {
            get
            {
                if (index < 0 || index >= _members.Count)
                {
                    throw new IndexOutOfRangeException();
                }

                return _members[index];
            }
        }

        private StyleConfigurationCollection MemberConfiguration
        {
            get { return ((StyleConfigurationSection)Configuration).Collections.Collection; }
        }

        /// <summary>
        /// Appends a member with default values and returns its index.
        /// </summary>
        public int AddMemberToCollection()
        {
            var member = new PropertyCollectionMember(Style, MemberConfiguration, this, _members.Count, null);
            _members.Add(member);
            RaiseCollectionChanged(NotifyCollectionChangedAction.Add, member);
            Style.OnMemberAdded(MemberConfiguration, member.Index);
            return member.Index;
        }

        /// <summary>
        /// Removes the member at index and renumbers the members after it; false out of range.
        /// </summary>
        public bool RemoveMemberFromCollection(int index)
        {
            if (index < 0 || index >= _members.Count)
            {
                return false;
            }

            PropertyCollectionMember member = _members[index];
            member.HasBeenRemoved = true;
            _members.RemoveAt(index);
            for (int i = index; i < _members.Count; i++)
            {
                _members[i].SetIndex(i);
            }

            RaiseCollectionChanged(NotifyCollectionChangedAction.Remove, member);
            Style.OnMemberRemoved(MemberConfiguration, index);
            return true;
        }

        private void RaiseCollectionChanged(NotifyCollectionChangedAction action, PropertyCollectionMember member)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(action, member, member.Index));
            }
        }

        internal override bool IsValid()
        {
            return base.IsValid() && _members.All(x => x.IsValid());
        }

        internal override void WriteTo(XElement element)
        {
            base.WriteTo(element);
            foreach (PropertyCollectionMember member in _members)
            {
                var child = new XElement(MemberConfiguration.Name);
                member.WriteTo(child);
                element.Add(child);
            }
        }

        public IEnumerator<PropertyCollectionMember> GetEnumerator()
        {
            return _members.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// One member of a collection.
    /// </summary>
    public class PropertyCollectionMember : PropertySection
    {
        private readonly PropertyCollection _collection;

        internal PropertyCollectionMember(Style style, StyleConfigurationCollection configuration, PropertyCollection collection, int index, XElement values)
            : base(style, configuration, collection.Path + "[" + index + "]", values)
        {
            _collection = collection;
            Index = index;
        }

        public int Index { get; private set; }

        public bool HasBeenRemoved { get; internal set; }

        internal void SetIndex(int index)
        {
            Index = index;
            Path = _collection.Path + "[" + index + "]";
        }
    }
}
