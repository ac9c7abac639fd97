// The app's control library (ViewerControlLibrary): MainMenuItem, written from its callers.
// A top-level entry of the streamer toolbar menu (View, Session, Tools, File Transfer, Chat, ...).
using System.Windows;
using System.Windows.Controls;

namespace ViewerControlLibrary
{
    public class MainMenuItem : MenuItem
    {
        public MainMenuItem()
        {
            Padding = new Thickness(10, 4, 10, 4);
        }
    }
}
