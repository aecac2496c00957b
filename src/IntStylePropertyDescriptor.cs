/*
 * Describes an integer style property. Its bounds are the configured minimum and maximum cast to
 * int. Its valid values are wrapped once, at construction, into a read-only list that callers
 * search by value, as AText does when looking up an option image.
 */
namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
    using Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration;
    using Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// A style property descriptor class for datatype integer
    /// </summary>
    public class IntStylePropertyDescriptor : StylePropertyDescriptor
    {
        public int LowerBound
        {
            get
            {
                return (int)this.ConfigValidValues.MinValue;
            }
        }

        public int UpperBound
        {
            get
            {
                return (int)this.ConfigValidValues.MaxValue;
            }
        }

        public ReadOnlyCollection<ValidValue> ValidValues { get; private set; }

        public override object DefaultValue
        {
            get
            {
                // Mirrors the double descriptor: a dynamic lower-bound range starts at its lower
                // bound, and every other validation type starts at 0.
                return this.ValidationType == ValidValuesTypes.DynLowerBoundRange ? this.LowerBound : default(int);
            }
        }

        internal IntStylePropertyDescriptor(PropertySection parentSection, StyleConfigurationProperty propertyConfig)
            : base(parentSection, propertyConfig)
        {
            // Each configured valid value is wrapped with the property's full path, in
            // configuration order. Unlike the bounds, this list is a snapshot taken at
            // construction and is not rebuilt afterwards.
            List<ValidValue> list = new List<ValidValue>();
            foreach (Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration.ValidValue vv in this.ConfigValidValues)
            {
                list.Add(new ValidValue(vv, propertyConfig.FullPath));
            }

            this.ValidValues = list.AsReadOnly();
        }
    }
}
