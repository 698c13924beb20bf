/*
 * Appearance and window layout options, each given its default in the constructor; only the
 * playlist font is left null.
 */
using Salamandra.Engine.Domain.Enums;

namespace Salamandra.Engine.Domain.Settings
{
    /// <summary>
    /// Theme, logo and the layout of the main window and the cartwall window.
    /// </summary>
    public class VisualSettings
    {
        public ThemeType Theme { get; set; }
        public string RadioLogoPath { get; set; }
        /// <summary>
        /// Widths of the aux player and upcoming events panes, 300 each by default.
        /// </summary>
        public double AuxiliaryPlayerWidth { get; set; }
        public double UpcomingEventsWidth { get; set; }
        /// <summary>
        /// History pane height and visibility; by default it shows at 200.
        /// </summary>
        public double PlayerHistoryHeight { get; set; }
        public bool PlayerHistoryVisible { get; set; }
        /// <summary>
        /// Main window bounds default to a 1024 by 720 window placed 50 from the top and left
        /// edges.
        /// </summary>
        public double WindowTop { get; set; }
        public double WindowLeft { get; set; }
        public double WindowWidth { get; set; }
        public double WindowHeight { get; set; }
        public bool IsMaximized { get; set; }
        /// <summary>
        /// Index of the selected tab in the left top area; 0, the first tab, by default.
        /// </summary>
        public int LeftTopTabIndex { get; set; }
        /// <summary>
        /// Cartwall window position, 100 and 100 by default; no size is kept for it.
        /// </summary>
        public double CartWindowTop { get; set; }
        public double CartWindowLeft { get; set; }

        /// <summary>
        /// The playlist's font (FontPickerWindow); null keeps the view's own.
        /// </summary>
        public FontInfo? PlaylistFont { get; set; }

        public VisualSettings()
        {
            Theme = ThemeType.Light;
            RadioLogoPath = string.Empty;
            AuxiliaryPlayerWidth = 300;
            UpcomingEventsWidth = 300;
            PlayerHistoryHeight = 200;
            PlayerHistoryVisible = true;
            WindowTop = 50;
            WindowLeft = 50;
            WindowWidth = 1024;
            WindowHeight = 720;
            IsMaximized = false;
            LeftTopTabIndex = 0;
            CartWindowTop = 100;
            CartWindowLeft = 100;
        }
    }
}
