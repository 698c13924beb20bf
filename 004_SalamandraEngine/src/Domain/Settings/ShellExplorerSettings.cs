namespace Salamandra.Engine.Domain.Settings
{
    public class ShellExplorerSettings
    {
    }
}
