// MainWindow imports Salamandra.Windows.Utils.Wpf and Salamandra.AudioConversion, and PlaylistView
// imports Salamandra.Engine.Helpers, but nothing from them is used; these declarations only make
// the namespaces exist.
namespace Salamandra.Windows.Utils.Wpf
{
}

namespace Salamandra.Engine.Helpers
{
}
