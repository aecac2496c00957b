using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling;
using ConfigConnection = Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration.ConfigConnection;

namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
    /// <summary>
    /// Static factory only; the private constructor means instances are never created, every model
    /// comes from LoadStyleTemplate or FromStyle.
    /// </summary>
    public sealed class StyleModelFactory
    {
        private StyleModelFactory()
        {
        }


        /// <summary>
        /// TemplateStyle - Create a StyleModel for a given ISOGen template.
        /// </summary>
        /// <param name="templatePath">Full path to the style template file.</param>
        /// <param name="appSchemaPath">Full path to the application schema</param>
        /// <param name="attributeMapContext">Name of the attribute map context</param>
        public static IStyleModel LoadStyleTemplate(string templatePath, string appSchemaPath, string attributeMapContext)
        {
            // The config connection is looked up from the application schema path, so the template
            // style is built against that schema.
            var configConnection = ConfigConnection.GetConfigConnection(appSchemaPath);
            Style templateStyle = new Style(configConnection, templatePath, attributeMapContext);
            return new StyleModel(templateStyle);
        }

        /// <summary>
        /// FromStyle - Create a normal StyleModel from a Style object from ProjectManagerNet.
        /// </summary>
        /// <param name="style">Style object from ProjectManagerNet to load</param>
        /// <param name="alternativeTemplatePath">If the style's template doesn't exist anymore use this one instead to fill in the structure.</param>
        public static IStyleModel FromStyle(Style style, string alternativeTemplatePath = "")
        {
            // An empty or null alternativeTemplatePath keeps the given style as it is; any other
            // value replaces it.
            Style activeStyle;
            if(string.IsNullOrEmpty(alternativeTemplatePath))
            {
                activeStyle = style;
            }
            else
            {
                // The replacement keeps the original style's config connection and owner but takes
                // its structure from the alternative template, so the passed style itself is not
                // the one wrapped.
                activeStyle = new Style(style.ConfigConnection, alternativeTemplatePath, style.Owner);
            }
            return new StyleModel(activeStyle);
        }
    }
}
