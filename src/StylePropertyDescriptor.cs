namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
    using Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models.Properties;
    using Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration;
    using Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling;
    using System.Windows.Media;

    /// <summary>
    /// Base class for the style property descriptors
    /// </summary>
    public abstract class StylePropertyDescriptor : IStyleElementDescriptor
    {
        /// underlying objects
        protected readonly StyleConfigurationProperty _propertyConfig;
        protected readonly PropertySection _parentSection;

        /// <summary>
        /// initial value of this property
        /// </summary>
        public abstract object DefaultValue
        {
            get;
        }

        /// <summary>
        /// returns the valid values for this property
        /// </summary>
        protected StyleConfigurationValidValues ConfigValidValues
        {
            get
            {
                // Valid values are resolved against the parent section on every access rather than
                // cached.
                return _propertyConfig.ValidValues(_parentSection);
            }
        }

        /// <summary>
        /// A factory method for creating the correct style property descriptor class
        /// for the input style configuration property
        /// </summary>
        /// <param name="propertyConfig">the style configuration property definition</param>
        /// <returns>the style property descriptor for the property's datatype</returns>
        internal static StylePropertyDescriptor Create(PropertySection parentSection, StyleConfigurationProperty propertyConfig)
        {
            // Datatypes with no case of their own fall through to the string descriptor; only
            // Unknown is rejected.
            switch (propertyConfig.DataType)
            {
                case StyleConfigurationProperty.DataTypes.Bool:
                    return new BooleanStylePropertyDescriptor(parentSection, propertyConfig);
                case StyleConfigurationProperty.DataTypes.Double:
                    return new DoubleStylePropertyDescriptor(parentSection, propertyConfig);
                case StyleConfigurationProperty.DataTypes.Int:
                    return new IntStylePropertyDescriptor(parentSection, propertyConfig);
                case StyleConfigurationProperty.DataTypes.Unknown:
                    // The exception message includes the full path so the failing configuration
                    // entry can be found.
                    throw new System.ArgumentException("Unknown Datatype for \"" + propertyConfig.FullPath + "\"");
                default:
                    return new StringStylePropertyDescriptor(parentSection, propertyConfig);
            }
        }

        #region propertydescriptor implementation
        public string DisplayName
        {
            get
            {
                return _propertyConfig.DisplayName;
            }
        }

        public string Description
        {
            get
            {
                return _propertyConfig.Description;
            }
        }

        public string HelpKeyword
        {
            get
            {
                return _propertyConfig.Helpstring;
            }
        }

        public bool Visible
        {
            get
            {
                return _propertyConfig.Visible;
            }
        }

        public string FullPath
        {
            get
            {
                return _propertyConfig.FullPath;
            }
        }

        public ProjectManagerNet.Configuration.StyleConfigurationProperty.DataTypes DataType
        {
            get
            {
                return _propertyConfig.DataType;
            }
        }

        public ValidValuesTypes ValidationType
        {
            get
            {
                return this.ConfigValidValues.ValueType;
            }
        }

        public string UnitsType
        {
            get
            {
                return _propertyConfig.UnitsType;
            }
        }

        public Pelrenor.PersonalISOGEN.ISOGENControlPanel.GalleryImages.OptionImages Images
        {
            get
            {
                // The gallery image service is fetched from the common service locator on every
                // access, so a registered IGalleryImageService must exist before this is read.
                var galleryImageService = (GalleryImages.IGalleryImageService)CommonServiceLocator.ServiceLocator.Current.
                                                                GetInstance(typeof(GalleryImages.IGalleryImageService));
                return galleryImageService.GetOptionImages(_propertyConfig.FullPath);
            }
        }

        public bool IsCollectionProperty
        {
            get
            {
                return _propertyConfig.IsCollectionProperty;
            }
        }

        public int ISOGENOptionSwitch
        {
            get
            {
                return _propertyConfig.OptionSwitchNumber;
            }
        }

        public int ISOGENOptionSwitchPosition
        {
            get
            {
                return _propertyConfig.OptionSwitchPosition;
            }
        }

        public int ISOGENOptionSwitchLength
        {
            get
            {
                return _propertyConfig.OptionSwitchLength;
            }
        }

        public bool ReadOnly
        {
            get
            {
                return _propertyConfig.ReadOnly;
            }
        }
        #endregion

        #region image handling
        /// <summary>
        /// returns the appropriate image (if any) for the valid value indicated by the string
        /// and this styleproperty (as defined in the configuration)
        /// </summary>
        /// <param name="key">the valid value</param>
        /// <returns>the image if found, null otherwise</returns>
        public Drawing GetGalleryImage(string key)
        {
            var galleryImageService = (GalleryImages.IGalleryImageService)CommonServiceLocator.ServiceLocator.Current.
                                                                GetInstance(typeof(GalleryImages.IGalleryImageService));
            return galleryImageService.GetOptionValueImage(_propertyConfig.FullPath, key);
        }
        #endregion

        protected StylePropertyDescriptor(Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling.PropertySection parentSection, StyleConfigurationProperty propertyConfig)
        {
            _parentSection = parentSection;
            _propertyConfig = propertyConfig;
        }
    }
}
