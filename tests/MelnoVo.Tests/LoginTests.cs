/*
 * Exercises the login page end to end against the Portal fixture, which is shared by the class and
 * sets MELNOVO_PORTAL. Each test drives the UI with scripted steps through Hacer and checks
 * Alertas, the current Shell route, field values and SecureStorage. Storage outlives each Arrancar
 * restart, so every test first clears or fills it.
 */
namespace MelnoVo.Tests;

public class LoginTests(Portal portal) : ConApp, IClassFixture<Portal>
{
    const string DatosKo = "Fallo de inicio: Identificador o contraseña incorrectos. Solicite datos de acceso a RRHH.";

    [Fact]
    public async Task Acceder_SegunResponde()
    {
        SecureStorage.RemoveAll();
        Arrancar();
        // Without a password, Acceder raises no alert at all.
        Hacer("type Cliente demo", "type Identificador ana", "tap Acceder");
        Assert.Equal("", Alertas);

        Hacer("type Contraseña mala", "tap Acceder");
        Assert.Contains(DatosKo, Alertas);
        // A rejected login stays on the login route and empties both fields.
        Assert.Equal(("login", "", ""), (Shell.Current.CurrentRoute, Campo<Entry>("Username").Text, Campo<Entry>("Password").Text));

        // Nothing listens at this address. The variable is restored right after, so the alert ends
        // with the bare prefix and no detail.
        Environment.SetEnvironmentVariable("MELNOVO_PORTAL", Portal.Libre());
        Hacer("type Identificador ana", "type Contraseña secreto", "tap Acceder");
        Environment.SetEnvironmentVariable("MELNOVO_PORTAL", portal.Url);
        Assert.EndsWith("Fallo de inicio: " + Environment.NewLine, Alertas);

        await SecureStorage.SetAsync("Cliente", "nadie");
        Hacer("type Cliente nadie", "tap Acceder");
        Assert.Contains("Fallo de inicio: Cliente incorrecto. Solicite datos de acceso a RRHH.", Alertas);
        // A rejected client is removed from storage, and its field is shown again.
        Assert.Null(await SecureStorage.GetAsync("Cliente"));
        Assert.True(Visible("Cliente"));

        Hacer("type Cliente demo", "tap Acceder");
        Assert.Equal("home", Shell.Current.CurrentRoute);
        // Without Recordar, the password is not stored.
        Assert.Null(await SecureStorage.GetAsync("Password"));

        await Shell.Current.GoToAsync("//login?r=RETURN");
        var login = Telefono.Pagina;
        Hacer("type Cliente demo", "type Identificador marta", "type Contraseña mi>clave", "tap Recordar", "tap Acceder");
        Assert.Equal("home", Shell.Current.CurrentRoute);
        Assert.DoesNotContain(login.GetVisualTreeDescendants(), e => e is Entry { IsFocused: true });
        // After a restart the stored client hides its field, and the stored credentials, including
        // the '>' character, fill the form.
        Arrancar();
        Assert.False(Visible("Cliente"));
        Assert.Equal(("marta", "mi>clave", true), (Campo<Entry>("Username").Text, Campo<Entry>("Password").Text, Campo<CheckBox>("chkRecordar").IsChecked));
    }

    [Fact]
    public void AtrasEnLogin_GuardaYSale()
    {
        SecureStorage.RemoveAll();
        var app = Arrancar();
        // Going back ends the app but still saves what was typed.
        Hacer("type Cliente demo", "type Identificador ana", "type Contraseña secreto", "tap Recordar", "back");
        Assert.True(app.Ended);
        Arrancar();
        Assert.Equal(("ana", true), (Campo<Entry>("Username").Text, Campo<CheckBox>("chkRecordar").IsChecked));
    }

    [Fact]
    public async Task VolverAlLogin_ResetBorraYReturnRellena()
    {
        await Guardar();
        Arrancar();
        await Shell.Current.GoToAsync("//login?r=RESET");
        Assert.Null(await SecureStorage.GetAsync("Cliente"));
        Assert.True(Visible("Cliente"));
        Assert.Null(Campo<Entry>("Username").Text);

        await Guardar();
        await Shell.Current.GoToAsync("//login?r=RETURN");
        Assert.Equal(("demo", "ana", true), (Campo<Entry>("Cliente").Text, Campo<Entry>("Username").Text, Campo<CheckBox>("chkRecordar").IsChecked));
    }
}
