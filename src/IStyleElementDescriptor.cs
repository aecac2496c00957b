namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
    /// <summary>
    /// This is a regular configuration object that also carries the information required to 
    /// localize the display name and read the correct value of the underlying style data.
    /// </summary>
    public interface IStyleElementDescriptor
    {
        string DisplayName { get; }
        string Description { get; }
        string HelpKeyword { get; }
        bool Visible { get; }
        /// <summary>
        /// FullPath is the long dotted name used to reach the underlying style value.
        /// </summary>
        string FullPath { get; }
    }
}
