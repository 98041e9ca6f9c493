/*
 * Starts the app as the phone would and checks what the login page shows and does. ConApp gives
 * each test the shared steps: it captures standard output so printed alerts can be read back,
 * starts the app, saves a remembered login, finds elements by x:Name and runs Telefono commands.
 * Tests are not run in parallel, since the app, the console and secure storage are shared by the
 * whole process.
 */
using MelnoVo;
using MelnoVo.Views;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelnoVo.Tests;

// la app arrancada como en el teléfono; las alertas, que salen por la salida estándar, se recogen
public abstract class ConApp
{
    readonly StringWriter salida = new();

    /// <summary>
    /// Each test gets a new instance, so Alertas holds only what was written during that test.
    /// </summary>
    protected ConApp() => Console.SetOut(salida);

    protected string Alertas => salida.ToString();

    protected static Application Arrancar()
    {
        var app = MauiProgram.CreateMauiApp().CreateApplication();
        Assert.NotNull(Telefono.Pagina);
        return app;
    }

    protected static async Task Guardar()
    {
        // Saves the login that Entrar types in HomeTests, with Recordar on.
        foreach (var (clave, valor) in new[] { ("Cliente", "demo"), ("Username", "ana"), ("Password", "secreto"), ("Recordar", "true") })
        {
            await SecureStorage.SetAsync(clave, valor);
        }
    }

    protected static T Campo<T>(string nombre) where T : Element => Telefono.Pagina.GetVisualTreeDescendants().OfType<T>().First(e => e.StyleId == nombre);

    protected static bool Visible(string nombre) => Telefono.Visibles(Telefono.Pagina).Any(e => e.StyleId == nombre);

    protected static void Hacer(params string[] ordenes)
    {
        foreach (var orden in ordenes) Telefono.Ejecutar(orden);
    }
}

public class InicioTests : ConApp
{
    [Fact]
    public async Task Inicio_MuestraLoginYLoGuardado()
    {
        SecureStorage.RemoveAll();
        Arrancar();
        Assert.Equal("login", Shell.Current.CurrentRoute);
        Assert.True(Visible("Cliente") && Visible("Username") && Visible("Password"));
        Assert.False(Campo<CheckBox>("chkRecordar").IsChecked);

        await Guardar();
        // A second start reads the saved values: the Cliente field is hidden and the others are
        // prefilled.
        Arrancar();
        Assert.False(Visible("Cliente"));
        Assert.Equal(["demo", "ana", "secreto"], new[] { "Cliente", "Username", "Password" }.Select(n => Campo<Entry>(n).Text));
        Assert.True(Campo<CheckBox>("chkRecordar").IsChecked);
    }

    [Fact]
    public void TocarRecordar_CambiaLaMarca()
    {
        SecureStorage.RemoveAll();
        Arrancar();
        Hacer("tap Recordar");
        Assert.True(Campo<CheckBox>("chkRecordar").IsChecked);
        Hacer("tap Recordar");
        Assert.False(Campo<CheckBox>("chkRecordar").IsChecked);
    }

    [Fact]
    public async Task Permiso_SePideUnaVez()
    {
        Arrancar();
        var login = (LoginPage)Telefono.Pagina;
        Assert.Equal(PermissionStatus.Unknown, await Permissions.CheckStatusAsync<Permissions.StorageRead>());
        Assert.Equal(PermissionStatus.Granted, await login.CheckAndRequestStorageReadPermission());
        Assert.Equal(PermissionStatus.Granted, await Permissions.CheckStatusAsync<Permissions.StorageRead>());
        Assert.Equal(PermissionStatus.Granted, await login.CheckAndRequestStorageReadPermission());
    }

    [Fact]
    public void FaltaUnColor_ElLoginNoAbre()
    {
        var app = Arrancar();
        app.Resources.MergedDictionaries[0].Remove("White");
        Assert.Throws<KeyNotFoundException>(() => new LoginPage());
    }
}
