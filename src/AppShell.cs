/*
 * Sets up navigation: login, listed first, and home are top-level routes, while resetpassword is
 * pushed as a separate HomePage.
 */
using MelnoVo.Views;

namespace MelnoVo;

public class AppShell : Shell
{
    public AppShell()
    {
        Items.Add(new ShellContent { Route = "login", ContentTemplate = new DataTemplate(typeof(LoginPage)) });
        Items.Add(new ShellContent { Route = "home", ContentTemplate = new DataTemplate(typeof(HomePage)) });

        Routing.RegisterRoute("resetpassword", typeof(HomePage));
    }
}
