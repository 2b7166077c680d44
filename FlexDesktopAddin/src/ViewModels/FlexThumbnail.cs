using System.ComponentModel;
using System.Windows.Media;

namespace Flex.Desktop.Addin.ViewModels
{
    /// <summary>
    /// Represents a thumbnail image view model.
    /// </summary>
    public class FlexThumbnail : INotifyPropertyChanged
    {
        private string path;
        private string name;
        private ImageSource image;
        private bool selected;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FlexThumbnail()
        {
            // set default name
            name = "Undefined";
        }

        /// <summary>
        /// Gets or sets the physical file path of the thumbnail.
        /// </summary>
        public string Path
        {
            get { return path; }
            // Notifies even when the value is unchanged. The names passed must match the property
            // names exactly, or WPF bindings won't refresh.
            set { path = value; OnPropertyChanged("Path"); }
        }

        /// <summary>
        /// Gets or sets the display name of the image.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        public ImageSource Image
        {
            get { return image; }
            set { image = value; OnPropertyChanged("Image"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            set { selected = value; OnPropertyChanged("Selected"); }
        }

        /// <summary>
        /// Called when a property value has been changed.
        /// </summary>
        /// <param name="propertyName">Name of the property that changed.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // Null when nothing is bound yet, so raising the event without this check would throw.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property has been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

    }
}
