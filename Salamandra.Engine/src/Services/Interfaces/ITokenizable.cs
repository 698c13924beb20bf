namespace Salamandra.Engine.Services.Interfaces
{
    /// <summary>
    /// Gives "%token%" placeholders and their values for now-playing texts.
    /// </summary>
    public interface ITokenizable
    {
        Dictionary<string, string> GetTokens();
    }
}
