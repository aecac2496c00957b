/*
 * Wraps a configuration valid value together with the path of the property it belongs to, passing
 * its value and display name straight through and looking up a matching gallery image when asked.
 */
using System.Windows.Media;
using Pelrenor.PersonalISOGEN.ISOGENControlPanel.GalleryImages;
using CommonServiceLocator;

namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
    public class ValidValue
    {
        private readonly string _propertyPath;
        private readonly Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration.ValidValue _validValue;

        public string Value
        {
            get { return _validValue.Value; }
        }

        public string DisplayName
        {
            get { return _validValue.DisplayName; }
        }

        public Drawing Image
        {
            get
            {
                // The image service is resolved on every read of Image, so nothing is cached in
                // this object.
                var galleryImageService = ServiceLocator.Current.GetInstance<IGalleryImageService>();
                return galleryImageService.GetOptionValueImage(_propertyPath, _validValue.Value);
            }
        }

        /// <summary>
        /// Internal, so only this assembly can create these wrappers.
        /// </summary>
        internal ValidValue(Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration.ValidValue validValue, string propertyPath)
        {
            _validValue = validValue;
            _propertyPath = propertyPath;
        }
    }
}
