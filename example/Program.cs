// The host example: starts MelnoVo on the MAUI stand-in and plays the phone (see README).
using MelnoVo;

// Creating the application runs App's constructor, which sets Application.Current and an AppShell
// as MainPage; Telefono reads everything through Shell.Current.
var app = MauiProgram.CreateMauiApp().CreateApplication();
Telefono.Mostrar();
// Reads one command per line until the app calls Quit or standard input ends.
for (string linea; !app.Ended && (linea = Console.ReadLine()) != null;)
{
    try
    {
        Telefono.Ejecutar(linea);
    }
    catch (Exception e)
    {
        // Any failure, such as an unknown command or a text not on screen, is printed after ? and
        // the loop goes on.
        Console.WriteLine($"? {e.Message}");
    }
    if (!app.Ended) Telefono.Mostrar();
}

public static class Telefono
{
    public static Page Pagina => Shell.Current.CurrentPage;

    // los elementos que se ven en la pantalla
    public static IEnumerable<Element> Visibles(Element e) => e is VisualElement { IsVisible: false } ? [] : e.LogicalChildren.Where(c => c != null).SelectMany(Visibles).Prepend(e);

    // el elemento que muestra ese texto, si no el de ese x:Name
    public static Element Buscar(string que) => Visibles(Pagina).FirstOrDefault(e => Texto(e) == que) ?? Visibles(Pagina).FirstOrDefault(e => e.StyleId == que) ?? throw new ArgumentException($"No está en pantalla: {que}");

    static string Texto(Element e) => e switch { Label l => l.Text, Button b => b.Text, Entry en => en.Placeholder, _ => null };

    // lo que recibe un toque: el botón o la vista con gestos más cercanos, subiendo por los padres
    static View Destino(Element e) => e == null || e is Button || e is View { GestureRecognizers.Count: > 0 } ? (View)e : Destino(e.Parent);

    public static void Ejecutar(string linea)
    {
        // Only the first space splits: "type Cliente demo" gives the command "type", then the
        // field "Cliente" and the text "demo".
        var partes = linea.Split(' ', 2);
        var resto = partes.Length > 1 ? partes[1] : "";
        switch (partes[0])
        {
            case "type":
                var campo = resto.Split(' ', 2);
                var entry = (Entry)Buscar(campo[0]);
                entry.Focus();
                entry.Text = campo.Length > 1 ? campo[1] : "";
                break;
            case "tap":
                var elemento = Buscar(resto);
                // Taps on anything but a CheckBox go to the nearest Button or gesture-bearing view
                // up the parent chain, so a label's text reaches its tappable container; with
                // none, nothing happens.
                if (elemento is CheckBox tick) tick.IsChecked = !tick.IsChecked;
                else if (Destino(elemento) is Button boton) boton.SendClicked();
                else foreach (var gesto in Destino(elemento)?.GestureRecognizers ?? []) gesto.SendTapped(Destino(elemento));
                break;
            case "back":
                Pagina.SendBackButtonPressed();
                break;
            case "":
                break;
            case "go":
                var web = Visibles(Pagina).OfType<WebView>().First();
                // The rest is resolved against the loaded page: from .../demo/app/Inicio.aspx,
                // "recuperarpasswordapp.aspx" gives .../demo/app/recuperarpasswordapp.aspx and
                // "/demo/Logout.aspx" keeps only the host.
                web.Source = new Uri(new Uri(web.Url ?? web.Source), resto).AbsoluteUri;
                break;
            default:
                throw new ArgumentException($"Orden desconocida: {partes[0]}");
        }
        // Waiting after every command lets background web loads finish before the screen is
        // printed; after 30 s it goes on regardless.
        Esperar();
    }

    // espera (30 s como mucho) a que ningún indicador de actividad esté en marcha
    public static bool Esperar() => SpinWait.SpinUntil(() =>
    {
        try
        {
            return Application.Current.Ended || !Shell.Current.Items.Select(i => i.Content).Append(Pagina).OfType<Page>()
                .SelectMany(p => p.GetVisualTreeDescendants()).OfType<ActivityIndicator>().Any(a => a.IsRunning);
        }
        catch (InvalidOperationException)
        {
            // An InvalidOperationException while walking the trees counts as still busy, so the
            // check runs again.
            return false;
        }
    }, TimeSpan.FromSeconds(30));

    public static void Mostrar()
    {
        Console.WriteLine($"--- {Shell.Current.CurrentRoute}");
        foreach (var e in Visibles(Pagina))
        {
            // Passwords show one * per character, and non-tappable labels and other elements print
            // nothing, so <...> marks what tap can reach.
            var linea = e switch
            {
                Entry en => $"[{en.Placeholder}] {(en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text)}",
                CheckBox c => $"[{(c.IsChecked ? "x" : " ")}] {c.StyleId}",
                Button b => $"<{b.Text}>",
                Label l when Destino(l) != null => $"<{l.Text}>",
                WebView w => $"web: {w.Url}",
                _ => null
            };
            if (linea != null) Console.WriteLine(linea);
        }
    }
}
