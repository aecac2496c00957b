namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
    using Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration;

    /// <summary>
    /// Read-only descriptor that passes every member through to the collection configuration it
    /// wraps. The configuration must be non-null before any member is read.
    /// </summary>
    public class StyleCollectionDescriptor : IStyleElementDescriptor
    {
        protected readonly StyleConfigurationCollection _collectionConfig;

        public StyleCollectionDescriptor(StyleConfigurationCollection collectionConfig)
            : base()
        {
            // No null check is made, so a null configuration fails only when a member is first
            // read.
            _collectionConfig = collectionConfig;
        }

        #region [ IStyleElementDescriptor Members ]

        /// <summary>
        /// Gets the display name for the property that can be shown in the UI.
        /// </summary>
        public string DisplayName
        {
            get { return _collectionConfig.DisplayName; }
        }

        /// <summary>
        /// Gets the description for the property.
        /// </summary>
        public string Description
        {
            get { return _collectionConfig.Description; }
        }

        /// <summary>
        /// Gets the help string if it exists
        /// </summary>
        public string HelpKeyword
        {
            get { return _collectionConfig.Helpstring; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IStyleElementDescriptor" /> is visible in the style config.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        public bool Visible
        {
            get { return _collectionConfig.Visible; }
        }

        public string FullPath
        {
            get { return _collectionConfig.FullPath; }
        }

        #endregion [ IStyleElementDescriptor Members ]
    }
}
