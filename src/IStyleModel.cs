using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Dynamic;
using Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling;

namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
    /// <summary>
    /// Returns style nodes in the order a caller should show them.
    /// </summary>
    public delegate IList<StyleNode> GetSortedListDelegate();

    /// <remarks>
    /// This interface provides convenient notation to access properties using the following notations:
    /// - shortname: style.ANCILLARY_PIPING_ETOL
    /// - Longname, accessed by the indexer: style["ANCILLARY_PIPING.ETOL"]
    /// This interface does not expose property paths in any shape or form:
    /// The model must provide some indication / feedback mechanism for the properties it wraps.
    /// It has therefore been decided that the properties will be tracked by an internal StyleNode reference stored
    /// in the StyleProperty object.
    /// It is then up to the convert function to track down these property paths based on that internal reference.
    /// </remarks>
    public interface IStyleModel : IDynamicMetaObjectProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Style Template name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// <see cref="Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling.Style.TemplatePath"/>
        /// </summary>
        string TemplatePath { get; }

        /// <summary>
        /// <see cref="Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration.ConfigConnection.Schemas[0].FullPath"/>
        /// </summary>
        string AppSchemaPath { get; }
        
        /// <summary>
        /// <see cref="Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling.Style.Owner"/>
        /// </summary>
        string AttributeMapContext { get; }

        /// <summary>
        /// This is xml that contains the hierarchy of the StyleProperties
        /// Set the Foreach GroupProvider (So we did not have to set a property for each property/group
        /// so it get's all the visible properties
        /// </summary>
        string HierarchyAsXml { get; }

        /// <summary>
        /// <see cref="DynamicMetaObjectBinder.Create"/>
        /// </summary>
        object this[string shortName] { get; }
        
        /// <summary>
        /// Provides a reference to the backing StyleProperty.
        /// </summary>
        StyleProperty GetStyleProperty(string propertyPath);

        /// <summary>
        /// Provides a reference to the backing StyleNode.
        /// </summary>
        StyleNode GetStyleNode(string propertyPath);

        /// <summary>
        /// Provides a AText lookup mechanism.
        /// </summary>
        AText GetAText(int isogenId);

        /// <summary>
        /// Provides a Report Definition lookup mechanism.
        /// </summary>
        ReportDefinition GetReportDefinition(string name);

        /// <summary>
        /// Validates and then converts to a Project Manager Style
        /// </summary>
        bool Export();

        /// <summary>
        /// Exports and then Saves to file.
        /// The Validating property will be set in the process.
        /// </summary>
        void SaveTo(string filePath);

        /// <summary>
        /// Used by the GUI for backward compatibility only.
        /// </summary>
        Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling.Style ProjectManagerStyle { get; }

        /// <summary>
        /// Raised for changes to single style properties, kept apart from the model's own
        /// PropertyChanged.
        /// </summary>
        event PropertyChangedEventHandler StylePropertyChanged;
        /// <summary>
        /// Raised when a collection inside the style gains or loses items.
        /// </summary>
        event NotifyCollectionChangedEventHandler StyleCollectionChanged;

        /// <summary>
        /// Raised when the state of the style as a whole changes rather than one property.
        /// </summary>
        event System.EventHandler StyleStateChanged;

        // for backup and logging
        ICollection<string> ChangedProperties { get; }
        /// <summary>
        /// Reported alongside ChangedProperties for backup and logging decisions.
        /// </summary>
        bool StyleWasMigrated { get; }

        /// <summary>
        /// determines whether the style backing this StyleModel is editable (in particular: not read-only)
        /// </summary>
        bool CanWriteStyle { get; }

        /// <summary>
        /// determines whether the style should be written as the current style
        /// </summary>
        bool ShouldWriteStyle { get; }
    }
}
