// Stand-in for CommunityToolkit.Maui: the status bar behaviour (nothing to colour here) and its builder call.
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Unlike the toolkit, this registers nothing.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum StatusBarStyle { Default, LightContent, DarkContent }
}

namespace CommunityToolkit.Maui.Behaviors
{
    public class StatusBarBehavior : Microsoft.Maui.Controls.Behavior
    {
        public Color StatusBarColor { get; set; }
        public Core.StatusBarStyle StatusBarStyle { get; set; }
    }
}
