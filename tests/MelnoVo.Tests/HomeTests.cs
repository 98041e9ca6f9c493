/*
 * Drives the app through Telefono commands against the Portal fixture and checks where it ends up.
 * Entrar clears secure storage, starts the app, logs in to client demo as ana with Recordar ticked
 * and asserts the home route, so each portal test begins on a freshly loaded home page. The tests
 * expect logging out, switching user and a load from Portal.Libre's address to return to login.
 * They also expect back to step through web history before leaving it, and a forgotten password to
 * need a client code first.
 */
namespace MelnoVo.Tests;

public class HomeTests(Portal portal) : ConApp, IClassFixture<Portal>
{
    static WebView Web() => Telefono.Pagina.GetVisualTreeDescendants().OfType<WebView>().Single();

    static void Entrar()
    {
        SecureStorage.RemoveAll();
        Arrancar();
        Hacer("type Cliente demo", "type Identificador ana", "type Contraseña secreto", "tap Recordar", "tap Acceder");
        Assert.Equal("home", Shell.Current.CurrentRoute);
    }

    [Fact]
    public async Task Portal_VuelveAlLoginAlSalirReiniciarOFallar()
    {
        Entrar();
        Assert.Equal(portal.Url + "/demo/app/Inicio.aspx", Web().Url);
        Assert.False(Telefono.Pagina.GetVisualTreeDescendants().OfType<ActivityIndicator>().Single().IsRunning);
        Hacer("go /demo/Logout.aspx");
        // Logging out must reach login with the username still filled, without Logout.aspx
        // appearing in portal.Registro.
        Assert.Equal(("login", "ana"), (Shell.Current.CurrentRoute, Campo<Entry>("Username").Text));
        Assert.DoesNotContain("Logout.aspx", portal.Registro);

        Entrar();
        Hacer("go /demo/ResetUser.aspx");
        // Switching user must clear the stored client code and show the Cliente field again.
        Assert.Equal(("login", null, true), (Shell.Current.CurrentRoute, await SecureStorage.GetAsync("Cliente"), Visible("Cliente")));

        Entrar();
        Hacer($"go {Portal.Libre()}/demo/app/Inicio.aspx");
        Assert.Equal("login", Shell.Current.CurrentRoute);
    }

    [Fact]
    public void AtrasEnElPortal_VuelvePaginaYLuegoAlLogin()
    {
        Entrar();
        Hacer("go recuperarpasswordapp.aspx", "back");
        Assert.Equal(portal.Url + "/demo/app/Inicio.aspx", Web().Url);
        Hacer("back");
        Assert.Equal("login", Shell.Current.CurrentRoute);
    }

    [Fact]
    public async Task Olvido_PideClienteYAbreLaRecuperacion()
    {
        SecureStorage.RemoveAll();
        Arrancar();
        Hacer("tap He olvidado la contraseña");
        Assert.Contains("Alerta: Introduzca el código de cliente", Alertas);
        Assert.True(Campo<Entry>("Cliente").IsFocused);
        Hacer("type Cliente demo", "tap He olvidado la contraseña");
        Assert.Equal("demo", await SecureStorage.GetAsync("Cliente"));
        Assert.Equal(("resetpassword", portal.Url + "/demo/app/recuperarpasswordapp.aspx"), (Shell.Current.CurrentRoute, Web().Url));
        Hacer("back");
        Assert.Equal("login", Shell.Current.CurrentRoute);
    }
}
