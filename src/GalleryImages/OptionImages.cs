using System.Collections.Generic;
using System.Windows.Media;

namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.GalleryImages
{
    /// <summary>
    /// The images of one option, keyed by value.
    /// </summary>
    public class OptionImages : Dictionary<string, Drawing>
    {
    }
}
