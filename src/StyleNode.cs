namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
    using Pelrenor.PersonalISOGEN.ProjectManagerNet;
    using Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration;
    using Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Dynamic;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using PropertySection = Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling.PropertySection;

    /// <summary>
    /// This dynamic object acts as a facade in between the .NET ProjectManagerWrapper and WPF application.  This
    /// class is dynamic in nature and will report dynamic properties as long as they are designated with this pattern:
    /// 
    /// &lt;propertyName&gt;_(Value | Descriptor | Expanded)
    /// </summary>
    public class StyleNode : DynamicObject, ICustomTypeDescriptor, INotifyPropertyChanged, IWeakEventListener
    {
        protected PropertySection _section;

        protected Dictionary<string, StyleNode> _cachedChildNodes;

        private PropertyDescriptorCollection _cachedProperties;

        /// <summary>
        /// This structure defines the member details of a dynamic StyleNode.  A dynamic member
        /// is named with either the format &lt;propertyName&gt; or &lt;propertyName&gt;_(Value | Descriptor | Expanded).
        /// </summary>
        private struct MemberDetails
        {
            /// <summary>
            /// This is the short name (actual isogen attribute name) for the style property
            /// </summary>
            public string ShortName;

            /// <summary>
            /// This is the isogen property attribute name.  If no attribute specifier is given 
            /// then this will default to the "Value" attribute (shortnameValue) which is the actual
            /// value assigned to the style property.
            /// </summary>
            public string AttributeName;
        }

        /// <summary>
        /// Gets or sets the style section associated with the node.
        /// </summary>
        internal PropertySection Section
        {
            get { return _section; }
            set
            {
                // Stop listening to the old section so it does not keep forwarding changes to this
                // node.
                if (_section != null)
                {
                    PropertyChangedEventManager.RemoveListener(_section, this, String.Empty);
                }

                _section = value;

                // A null section would make the listener registration fail. Swapping sections
                // discards cached child nodes, but the cached property descriptors are kept.
                PropertyChangedEventManager.AddListener(_section, this, String.Empty);
                _cachedChildNodes = new Dictionary<string, StyleNode>();
            }
        }

        internal static StyleNode Create(PropertySection section)
        {
            if (section == null)
            {
                throw new ArgumentException("Cannot be null", nameof(section));
            }

            // A collection section always gets a StyleCollectionNode, and any other section gets a
            // plain StyleNode.
            if (!(section is PropertyCollection))
            {
                return new StyleNode(section);
            }

            return Create((PropertyCollection)section);
        }

        internal static StyleCollectionNode Create(PropertyCollection section)
        {
            if (section == null)
            {
                throw new ArgumentException("Cannot be null", nameof(section));
            }

            return new StyleCollectionNode(section);
        }

        protected StyleNode(PropertySection section)
        {
            Section = section;
        }

        /// <summary>
        /// Without a section, any call that reads _section or the child cache fails until Section
        /// is assigned.
        /// </summary>
        protected StyleNode()
        {
        }

        /// <summary>
        /// The finalizer removes the weak listener from the section so the manager does not keep
        /// dead entries.
        /// </summary>
        ~StyleNode()
        {
            if (_section != null)
            {
                PropertyChangedEventManager.RemoveListener(_section, this, String.Empty);
            }
        }

        private bool _isActive = true;

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                //  only raise the property changed flag if the value has changed
                if (!_isActive.Equals(value))
                {
                    _isActive = value;
                    RaisePropertyChanged(new PropertyChangedEventArgs("IsActive"));
                }
            }
        }

        /// <summary>
        /// Gets the display name for the default property
        /// </summary>
        public string DisplayName
        {
            get { return _section.Configuration.DisplayName; }
        }

        /// <summary>
        /// Gets the path associated with a specific style node child.
        /// E.g., Content.Droprates.
        /// </summary>
        public string Path
        {
            get { return _section.Path; }
        }

        /// <summary>
        /// Gets the dynamic member details from the style node member. 
        /// </summary>
        /// <param name="memberPathSection">The member path section.</param>
        /// <returns></returns>
        private static MemberDetails GetMemberDetails(string memberPathSection)
        {
            var details = new MemberDetails();
            // A name with no underscore refers to the property value itself.
            if (!memberPathSection.Contains('_'))
            {
                details.ShortName = memberPathSection;
                details.AttributeName = "Value";
            }
                // if the name ends with '_Value', '_Descriptor' or '_Expanded' handle accordingly
            else
            {
                // Only the text after the last underscore is the attribute. For example,
                // "contentDroprates_Value" gives ShortName "contentDroprates" and AttributeName
                // "Value", and "a_b_Expanded" gives ShortName "a_b".
                details.AttributeName = memberPathSection.Split('_').Last();
                details.ShortName = memberPathSection.Substring(0, memberPathSection.Length - (details.AttributeName.Length + 1));
            }

            return details;
        }

        public object this[string shortName]
        {
            get
            {
                // A null value is indistinguishable from an unknown name, so both throw.
                object val = GetPropertyValue(shortName);
                if (val == null)
                {
                    throw new ArgumentOutOfRangeException("shortName");
                }

                return val;
            }
            set
            {
                // SetPropertyValue returns false only when the section raises
                // ProjectManagerException.
                if (!SetPropertyValue(shortName, value))
                {
                    throw new ArgumentOutOfRangeException("shortName");
                }
            }
        }

        public bool HasPropertyOrSection(string shortName)
        {
            return _section.Configuration[shortName] != null;
        }

        public string GetExpandedPropertyValue(string shortName)
        {
            return _section.GetExpandedPropertyValue(shortName);
        }

        public string GetPropertyDisplayName(string shortName)
        {
            StyleConfigurationProperty propertyConfig = _section.Configuration[shortName];
            if (propertyConfig != null)
            {
                return propertyConfig.DisplayName;
            }

            return shortName;
        }

        /// <summary>
        /// Gets the style property descriptor for the provided property name.  For
        /// the users sake the shortname is used since this is what is defined in both
        /// the style settings file and the reporting definition file.
        /// </summary>
        /// <param name="shortName">The property shortname.</param>
        /// <returns></returns>
        public StylePropertyDescriptor GetPropertyDescriptor(string shortName)
        {
            StyleConfigurationProperty propertyConfig = _section.Configuration[shortName];
            if (propertyConfig != null)
            {
                // A new descriptor is created on every call. Callers should compare descriptors by
                // content, not by identity.
                return StylePropertyDescriptor.Create(_section, propertyConfig);
            }

            return null;
        }

        public StyleProperty GetProperty(string shortName)
        {
            // Each call creates a new StyleProperty and registers another weak listener on this
            // node.
            return new StyleProperty(this, shortName);
        }

        /// <summary>
        /// Provides the implementation for property gets. 
        /// Classes derived from the DynamicObject class can override 
        /// this method to specify dynamic behavior for operations such as getting a value for a property.
        /// </summary>
        /// <param name="binder">Provides information about the object that called the dynamic operation. 
        /// The binder.Name property provides the name of the member on which getting the value is being invoked. 
        /// For example, for the Console.WriteLine(sampleObject.SampleProperty) statement, 
        /// where sampleObject is an instance of the class derived from the DynamicObject class, 
        /// binder.Name returns "SampleProperty". 
        /// The binder.IgnoreCase property specifies whether the member name is case-sensitive.</param>
        /// <param name="result">The result of the get operation. For example, 
        /// if the method is called for a property, you can assign the property value 
        /// to result.</param>
        /// <returns>
        /// true if the operation is successful; otherwise, false.
        /// If this method returns false, the run-time binder of the language determines the behavior. 
        /// (In most cases, a language-specific run-time exception is thrown.) 
        /// </returns>
        /// <remarks>
        /// This call will either return a style node or a property value depending on the member name
        /// supplied.  Each member name maps to inner style properties.  For example we could have:
        /// 
        /// contentDroprates, which would return a StyleNode
        /// contentDroprates_Value, which would return a string value
        /// contentDroprates_Descriptor, which would return a style property descriptor, or
        /// contentDroprates_Expanded, which would return the expanded property value.
        /// </remarks>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            bool rtn = false;

            MemberDetails memberDetails = GetMemberDetails(binder.Name);
            // Unrecognised suffixes return false, so the runtime binder reports a missing member.
            switch (memberDetails.AttributeName)
            {
                case "Value":
                    result = GetPropertyValue(memberDetails.ShortName);
                    rtn = (result != null);
                    break;

                case "Descriptor":
                    result = GetPropertyDescriptor(memberDetails.ShortName);
                    rtn = (result != null);
                    break;

                case "Expanded":
                    result = GetExpandedPropertyValue(memberDetails.ShortName);
                    // Expanded always reports success, even when the expanded value is null.
                    rtn = true;
                    break;

                default:
                    result = null;
                    break;
            }

            return rtn;
        }

        internal object GetPropertyValue(string shortName)
        {
            // Section-valued children are cached so that repeated binding reads return the same
            // node instance. Plain values are never cached and are read from the section each
            // time.
            if (!_cachedChildNodes.ContainsKey(shortName))
            {
                object val = _section[shortName];
                if (val is PropertySection)
                {
                    val = StyleNode.Create((PropertySection)val);
                    _cachedChildNodes[shortName] = (StyleNode)val;
                }

                return val;
            }

            return _cachedChildNodes[shortName];
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            bool rtn = false;

            MemberDetails memberDetails = GetMemberDetails(binder.Name);
            switch (memberDetails.AttributeName)
            {
                case "Value":
                    rtn = SetPropertyValue(memberDetails.ShortName, value);
                    break;
                // Only "_Value" members and names without an underscore are writable. Descriptor
                // and Expanded members are read-only.
                default:
                    break;
            }

            return rtn;
        }

        /// <summary>
        /// Returns the enumeration of all dynamic member names.
        /// </summary>
        /// <returns>
        /// A sequence that contains dynamic member names.
        /// </returns>
        public override IEnumerable<string> GetDynamicMemberNames()
        {
            var bindingFlags = BindingFlags.Public | BindingFlags.Instance;

            // Only members declared beyond the immediate base type are reported. Members inherited
            // from higher up in the hierarchy are filtered out by name.
            var baseClassMembers = _section.GetType().BaseType.GetMembers(bindingFlags).Select(a => a.Name);
            return _section.GetType().GetMembers(bindingFlags).Where(a => !baseClassMembers.Contains(a.Name)).Select(a => a.Name);
        }

        private bool SetPropertyValue(string shortName, object value)
        {
            // Only ProjectManagerException is turned into a false return. Any other exception
            // propagates to the caller.
            try
            {
                _section[shortName] = value;
            }
            catch (ProjectManagerException)
            {
                return false;
            }

            return true;
        }

        #region [ ICustomTypeDescriptor Members ]

        /// <summary>
        /// Returns a collection of custom attributes for this instance of a component
        /// </summary>
        /// <returns>
        /// An System.ComponentModel.AttributeCollection containing the attributes
        /// for this object.
        /// </returns>
        public AttributeCollection GetAttributes()
        {
            return new AttributeCollection(new Attribute[0]);
        }

        /// <summary>
        /// Returns the class name of this instance of a component.
        /// </summary>
        /// <returns>
        /// The class name of the object, or null if the class does not have
        /// a name.
        /// </returns>
        public string GetClassName()
        {
            return "StyleNode" + _section.GetType().Name;
        }

        /// <summary>
        /// Returns the name of this instance of a component.
        /// </summary>
        /// <returns>
        /// The name of the object, or null if the object does not have a name.
        /// </returns>
        public string GetComponentName()
        {
            // The component name is only as unique as the default hash code.
            return GetClassName() + GetHashCode();
        }

        /// <summary>
        /// Returns a type converter for this instance of a component.
        /// </summary>
        /// <returns>
        /// A System.ComponentModel.TypeConverter that is the converter for
        /// this object, or null if there is no System.ComponentModel.TypeConverter
        /// for this object.
        /// </returns>
        public TypeConverter GetConverter()
        {
            return null;
        }

        /// <summary>
        /// Returns the default event for this instance of a component.
        /// </summary>
        /// <returns>
        /// An System.ComponentModel.EventDescriptor that represents the default
        /// event for this object, or null if this object does not have events.
        /// </returns>
        public EventDescriptor GetDefaultEvent()
        {
            return null;
        }

        /// <summary>
        /// Returns the default property for this instance of a component.
        /// </summary>
        /// <returns>
        /// A System.ComponentModel.PropertyDescriptor that represents the default
        /// property for this object, or null if this object does not have properties.
        /// </returns>
        public PropertyDescriptor GetDefaultProperty()
        {
            return null;
        }

        /// <summary>
        /// Returns an editor of the specified type for this instance of a component.
        /// </summary>
        /// <param name="editorBaseType">A System.Type that represents the editor for this object.</param>
        /// <returns>
        /// An System.Object of the specified type that is the editor for this
        /// object, or null if the editor cannot be found
        /// </returns>
        public object GetEditor(Type editorBaseType)
        {
            return null;
        }

        /// <summary>
        /// Returns the events for this instance of a component using the specified
        /// attribute array as a filter.
        /// </summary>
        /// <param name="attributes">An array of type System.Attribute that is used as a filter.</param>
        /// <returns>
        /// An System.ComponentModel.EventDescriptorCollection that represents the
        /// filtered events for this component instance.
        /// </returns>
        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return new EventDescriptorCollection(new EventDescriptor[0]);
        }

        /// <summary>
        /// Returns the events for this instance of a component.
        /// </summary>
        /// <returns>
        /// An System.ComponentModel.EventDescriptorCollection that represents the
        /// events for this component instance.
        /// </returns>
        public EventDescriptorCollection GetEvents()
        {
            return new EventDescriptorCollection(new EventDescriptor[0]);
        }

        /// <summary>
        /// Returns the properties for this instance of a component using the attribute
        /// array as a filter.
        /// </summary>
        /// <param name="attributes">An array of type System.Attribute that is used as a filter.</param>
        /// <returns>
        /// A System.ComponentModel.PropertyDescriptorCollection that represents
        /// the filtered properties for this component instance.
        /// </returns>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetProperties();
        }

        /// <summary>
        /// Makes property grids show an exclusive drop-down, so only the supplied values can be
        /// chosen.
        /// </summary>
        protected class StringWithValidValuesConverter : StringConverter
        {
            private readonly System.Collections.ICollection _validValues;

            public StringWithValidValuesConverter(System.Collections.ICollection validValues)
            {
                _validValues = validValues;
            }

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                return true;
            }

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                return new StandardValuesCollection(_validValues);
            }
        }

        protected class NodePropertyDescriptor : PropertyDescriptor
        {
            private readonly string _propertyName;
            private readonly Type _propertyType;
            private readonly TypeConverter _converter;

            public NodePropertyDescriptor(
                string propertyName, Type propertyType, System.Collections.ICollection validValues = null)
                : base(propertyName, null)
            {
                _propertyName = propertyName;
                _propertyType = propertyType;
                // The drop-down is used only for string properties that have at least one valid
                // value. All other properties use the default converter.
                if (propertyType == typeof(string) && validValues != null && validValues.Count > 0)
                {
                    _converter = new StringWithValidValuesConverter(validValues);
                }
            }

            public override Type ComponentType
            {
                get
                {
                    return typeof(StyleNode);
                }
            }

            public override bool IsReadOnly
            {
                get
                {
                    return false;
                }
            }

            public override Type PropertyType
            {
                get
                {
                    return _propertyType;
                }
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override void ResetValue(object component)
            {
                throw new NotSupportedException();
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }

            public override object GetValue(object component)
            {
                var node = (StyleNode) component;
                return node.GetPropertyValue(_propertyName);
            }

            public override void SetValue(object component, object value)
            {
                var node = (StyleNode)component;
                node[_propertyName] = value;
            }

            // This flavor of TypeConverter is capable of creating custom drop
            // downs with possible values showing.
            public override TypeConverter Converter
            {
                get { return _converter ?? base.Converter; }
            }
        }

        /// <summary>
        /// Returns the set of properties for this instance of a component.
        /// </summary>
        /// <returns>
        /// A System.ComponentModel.PropertyDescriptorCollection that represents
        /// the properties for this component instance.
        /// </returns>
        public PropertyDescriptorCollection GetProperties()
        {
            // The descriptor set is built once per node and reused, even after the section is
            // replaced.
            if (_cachedProperties != null)
            {
                return _cachedProperties;
            }

            // Properties defined by the section's base type are excluded, so only the
            // section-specific style properties are exposed.
            var typeDescriptorProperties = TypeDescriptor.GetProperties(_section.GetType().BaseType);
            var properties = TypeDescriptor.GetProperties(_section)
                .Cast<PropertyDescriptor>()
                .Where(a => !typeDescriptorProperties.Contains(a))
                .Select(a => new NodePropertyDescriptor(a.Name, a.PropertyType, GetValidValueStringsForProperty(a.Name)));

            _cachedProperties = new PropertyDescriptorCollection(properties.ToArray());
            return _cachedProperties;
        }

        private List<string> GetValidValueStringsForProperty(string propertyName)
        {
            // The configuration check comes first because asking the section for valid values of
            // an unconfigured name is avoided. An empty list disables the drop-down.
            if (_section.Configuration[propertyName] == null)
            {
                // if the property configuration is null, then we don't have a valid
                // style property, so return an empty list
                return new List<string>();
            }

            return new List<string>(_section.ValidValues(propertyName).Select(a => a.Value));
        }

        /// <summary>
        /// Returns an object that contains the property described by the property
        /// descriptor.
        /// </summary>
        /// <param name="pd">A System.ComponentModel.PropertyDescriptor that represents the property whose owner is to be found.</param>
        /// <returns>
        /// An System.Object that represents the owner of the specified property.
        /// </returns>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        #endregion [ ICustomTypeDescriptor Members ]

        #region [ InotifyPropertyChanged Members ]

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #endregion [ INotifyPropertyChanged Members ]

        #region [ IWeakEventListener Members ]

        /// <summary>
        /// Custom message handler to identify message types that can be received.
        /// </summary>
        /// <param name="managerType"></param>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public virtual bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(PropertyChangedEventManager))
            {
                // Section change events are forwarded unchanged, so the property names are those
                // of the section.
                RaisePropertyChanged((PropertyChangedEventArgs)e);
                return true;
            }

            return false;
        }

        #endregion [ IWeakEventListener Members ]
    }
}
