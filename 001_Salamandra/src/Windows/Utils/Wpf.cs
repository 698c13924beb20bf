// MainWindow imports Salamandra.Windows.Utils.Wpf (and Salamandra.AudioConversion) but uses nothing from
// them; these declarations only make the namespaces exist.
namespace Salamandra.Windows.Utils.Wpf
{
}

namespace Salamandra.AudioConversion
{
}
