// The app's control library (ViewerControlLibrary): SubMenuItem, written from its callers.
// A plain entry inside a toolbar menu; the Tools search filters these by Header and hides them with Height 0.
using System.Windows.Controls;

namespace ViewerControlLibrary
{
    public class SubMenuItem : MenuItem
    {
    }
}
