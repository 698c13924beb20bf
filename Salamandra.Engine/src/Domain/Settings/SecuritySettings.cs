namespace Salamandra.Engine.Domain.Settings
{
    /// <summary>
    /// The password that guards the listed actions (kept as typed, see SecurityView's text).
    /// </summary>
    public class SecuritySettings
    {
        public bool EnableSecurity { get; set; }
        public string Password { get; set; }
        public List<string> Actions { get; set; }

        public SecuritySettings()
        {
            EnableSecurity = false;
            Password = string.Empty;
            Actions = new List<string>();
        }
    }
}
