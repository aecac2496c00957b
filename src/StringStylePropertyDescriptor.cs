namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
    using Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    
    /// <summary>
    /// Descriptor for string style properties, which exposes the configured valid values for
    /// drop-down lists.
    /// </summary>
    public class StringStylePropertyDescriptor : StylePropertyDescriptor
    {
        /// <summary>
        /// Gets each valid value for this property
        /// </summary>
        public ReadOnlyCollection<ValidValue> ValidValues { get; private set; }

        public override object DefaultValue
        {
            get
            {
                // A default exists only for option switch properties that have configured valid
                // values. Every other case falls back to an empty string.
                if (ISOGENOptionSwitch != ISOGENSwitchType.None && ConfigValidValues.Count > 0)
                {
                    return ConfigValidValues.ValidValueWithMapping(ConfigValidValues.DefaultMapping).Value;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringStylePropertyDescriptor" /> class.
        /// </summary>
        /// <param name="parentSection">The parent section for the style element.</param>
        /// <param name="propertyConfig">The style property config that links back to this style element.</param>
        internal StringStylePropertyDescriptor(PropertySection parentSection, ProjectManagerNet.Configuration.StyleConfigurationProperty propertyConfig)
            : base(parentSection, propertyConfig)
        {
            var validValues = new List<ValidValue>();
            foreach (ProjectManagerNet.Configuration.ValidValue value in ConfigValidValues)
            {
                // Each configured value is wrapped with the property's full path. The list is
                // built once here, so later changes to the configuration are not reflected.
                validValues.Add(new ValidValue(value, propertyConfig.FullPath));
            }

            ValidValues = validValues.AsReadOnly();
        }
    }
}
