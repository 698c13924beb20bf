/*
 * A settings section with no members; it holds no values.
 */
namespace Salamandra.Engine.Domain.Settings
{
    public class NowPlayingTemplateSettings
    {
    }
}
