/*
 * StylePropertyDescriptorTests loads a Style from the Data files under owner TEST, opens its
 * Options section and passes one property's configuration to StylePropertyDescriptor.Create.
 * Across the tests it checks which descriptor type Create picks, what Create throws for a data
 * type it cannot handle, and each descriptor's DefaultValue.
 */
using System;
using System.IO;
using Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration;
using Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling;
using Xunit;

namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models.Tests
{
    /// <summary>
    /// StylePropertyDescriptor.Create over the Options section of Data/Schema.xml, which the
    /// stand-in loads with Data/Style.xml.
    /// </summary>
    public class StylePropertyDescriptorTests
    {
        private static string DataPath(string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", fileName);
        }

        /// <summary>
        /// Each call builds a new Style, so the style file is read again and no state carries from
        /// one call to the next. OpenPropertySection gives null when the path names no section, so
        /// a schema without Options fails here with a NullReferenceException rather than a failed
        /// assertion.
        /// </summary>
        private static StylePropertyDescriptor Describe(string name)
        {
            var style = new Style(ConfigConnection.GetConfigConnection(DataPath("Schema.xml")), DataPath("Style.xml"), "TEST");
            PropertySection section = style.OpenPropertySection("Options");
            return StylePropertyDescriptor.Create(section, section.Configuration[name]);
        }

        [Fact]
        public void Create_GivesTheDescriptorOfEachDataType()
        {
            Assert.IsType<BooleanStylePropertyDescriptor>(Describe("Flag"));
            Assert.IsType<IntStylePropertyDescriptor>(Describe("Count"));
            Assert.IsType<DoubleStylePropertyDescriptor>(Describe("Scale"));
            Assert.IsType<StringStylePropertyDescriptor>(Describe("Mode"));
        }

        [Fact]
        public void Create_RejectsAnUnknownDataTypeNamingItsPath()
        {
            // The message must hold the section path and the property name joined by a dot, not
            // the bare name.
            var exception = Assert.Throws<ArgumentException>(() => Describe("Shape"));
            Assert.Contains("Options.Shape", exception.Message);
        }

        [Fact]
        public void BoolDefault_IsTheDefaultMappedValueOnlyForAnOptionSwitchWithValidValues()
        {
            Assert.Equal(true, Describe("Flag").DefaultValue);
            // The unswitched and free variants fall back to false instead of the mapped default.
            Assert.Equal(false, Describe("UnswitchedFlag").DefaultValue);
            Assert.Equal(false, Describe("FreeFlag").DefaultValue);
        }

        [Fact]
        public void StringDefault_IsTheDefaultMappedValueOnlyForAnOptionSwitchWithValidValues()
        {
            Assert.Equal("Iso", Describe("Mode").DefaultValue);
            Assert.Equal("", Describe("UnswitchedMode").DefaultValue);
            Assert.Equal("", Describe("FreeMode").DefaultValue);
        }

        [Fact]
        public void NumericDefault_IsTheLowerBoundOnlyForADynamicLowerBoundRange()
        {
            Assert.Equal(2, Describe("Count").DefaultValue);
            // Limit and Ratio fall back to zero instead of their lower bound.
            Assert.Equal(0, Describe("Limit").DefaultValue);
            Assert.Equal(0.5, Describe("Scale").DefaultValue);
            Assert.Equal(0.0, Describe("Ratio").DefaultValue);
        }
    }
}
