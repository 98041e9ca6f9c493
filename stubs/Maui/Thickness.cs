// Stand-in for Microsoft.Maui.Thickness.
namespace Microsoft.Maui;

public readonly record struct Thickness(double Left, double Top, double Right, double Bottom)
{
    public Thickness(double uniform) : this(uniform, uniform) { }
    public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
}
