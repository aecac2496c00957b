/*
 * Describes a double style property. Its bounds pass through the minimum and maximum of the
 * configured valid values, which are fetched again from the configuration on every read.
 */
namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
    using Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration;
    using Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling;

    /// <summary>
    /// A style property descriptor class of datatype double
    /// </summary>
    public class DoubleStylePropertyDescriptor : StylePropertyDescriptor
    {
        public double LowerBound
        {
            get
            {
                return this.ConfigValidValues.MinValue;
            }
        }

        public double UpperBound
        {
            get
            {
                return this.ConfigValidValues.MaxValue;
            }
        }

        public override object DefaultValue
        {
            get
            {
                // Only a dynamic lower-bound range defaults to its lower bound, for example 1.5
                // when the configured minimum is 1.5; every other validation type defaults to 0.0.
                return this.ValidationType == ValidValuesTypes.DynLowerBoundRange ? this.LowerBound : default(double);
            }
        }

        internal DoubleStylePropertyDescriptor(PropertySection parentSection, StyleConfigurationProperty propertyConfig)
            : base(parentSection, propertyConfig)
        { }
    }
}
