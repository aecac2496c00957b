using System.Windows.Media;

namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.GalleryImages
{
    /// <summary>
    /// The control panel's gallery of option images, which it registers with the service locator.
    /// </summary>
    public interface IGalleryImageService
    {
        /// <summary>
        /// The images of every value of the option at a property path.
        /// </summary>
        OptionImages GetOptionImages(string propertyPath);

        /// <summary>
        /// The image of one value of the option at a property path, or null.
        /// </summary>
        Drawing GetOptionValueImage(string propertyPath, string value);
    }
}
