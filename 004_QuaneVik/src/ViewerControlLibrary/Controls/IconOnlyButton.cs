// The app's control library (ViewerControlLibrary): IconOnlyButton, written from its callers.
// A flat button that shows only an icon: its Content is an ImageSource (e.g. a DrawingImage from the
// app's resources) or any element; an ImageSource is drawn as an Image, not as text.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ViewerControlLibrary
{
    public class IconOnlyButton : Button
    {
        public IconOnlyButton()
        {
            Background = Brushes.Transparent;
            BorderThickness = new Thickness(0);
            Padding = new Thickness(4);

            // Content set to an ImageSource is shown as a picture.
            FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, new Binding());
            image.SetValue(Image.StretchProperty, Stretch.Uniform);
            DataTemplate imageTemplate = new DataTemplate(typeof(ImageSource)) { VisualTree = image };
            Resources.Add(new DataTemplateKey(typeof(ImageSource)), imageTemplate);
        }
    }
}
