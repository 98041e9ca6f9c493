// Stand-in for the company's HR portal: the pages MelnoVo asks for, for the clients and users of clientes.json.
// Start: dotnet run --project stubs/HrPortal -- --urls http://127.0.0.1:5080
using System.Text;
using System.Text.Json;

var clientes = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "clientes.json")));
var app = WebApplication.Create(args);
app.MapGet("/{cliente}/{**pagina}", (string cliente, string pagina, string data1, string data2) =>
{
    if (!clientes.TryGetValue(cliente, out var usuarios)) return Results.NotFound();
    string Texto(string base64) => Encoding.UTF8.GetString(Convert.FromBase64String(base64 ?? ""));
    return pagina.ToLowerInvariant() switch
    {
        "loginapp.aspx" => Results.Redirect(usuarios.TryGetValue(Texto(data1), out var clave) && clave == Texto(data2) ? $"/{cliente}/app/Inicio.aspx" : $"/{cliente}/DatosIncorrectos.aspx"),
        "app/inicio.aspx" => Results.Content($"<a href=\"/{cliente}/Logout.aspx\">Salir</a> <a href=\"/{cliente}/ResetUser.aspx\">Cambiar de usuario</a>", "text/html"),
        "app/recuperarpasswordapp.aspx" => Results.Content("Recuperar contraseña", "text/html"),
        "datosincorrectos.aspx" => Results.Content("Identificador o contraseña incorrectos", "text/html"),
        _ => Results.NotFound()
    };
});
app.Run();
