/*
 * Describes a boolean style property. The true and false images come from the base class's gallery
 * lookup, keyed by the strings "true" and "false". The default value is read from the configured
 * valid values when the property maps to an ISOGEN option switch.
 */
namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
    using Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration;
    using Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling;
    using System.Windows.Media;

    /// <summary>
    /// A style property descriptor class of datatype boolean
    /// </summary>
    public class BooleanStylePropertyDescriptor : StylePropertyDescriptor
    {
        public Drawing TrueImage
        {
            get
            {
                return GetGalleryImage("true");
            }
        }

        public Drawing FalseImage
        {
            get
            {
                return GetGalleryImage("false");
            }
        }

        public override object DefaultValue
        {
            get
            {
                // The default comes from configuration only when the property is tied to an option
                // switch and has at least one configured valid value; otherwise it is false.
                if (this.ISOGENOptionSwitch != ISOGENSwitchType.None && this.ConfigValidValues.Count > 0)
                {
                    var value = this.ConfigValidValues.ValidValueWithMapping(this.ConfigValidValues.DefaultMapping).Value;
                    // The mapped value is compared ignoring case, so "TRUE" or "true" gives true
                    // and any other text gives false.
                    return value.Equals("True", System.StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    return default(bool);
                }
            }
        }

        internal BooleanStylePropertyDescriptor(PropertySection parentSection, StyleConfigurationProperty propertyConfig)
            : base(parentSection, propertyConfig)
        { }
    }
}
