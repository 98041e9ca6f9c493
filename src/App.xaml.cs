/*
 * Initializes its components, then makes a new AppShell the main page.
 */
namespace MelnoVo;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();

        MainPage = new AppShell();
    }
}
