using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace MelnoVo.Tests;

// el portal de pruebas (stubs/HrPortal) en un puerto libre de 127.0.0.1, y la app apuntando a él
public sealed class Portal : IDisposable
{
    readonly Process proceso;
    readonly ConcurrentQueue<string> salida = new();

    public Portal()
    {
        // This address had a free port when chosen; the portal then binds it.
        Url = Libre();
        proceso = Process.Start(new ProcessStartInfo("dotnet", $"HrPortal.dll --urls {Url}") { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true });
        var listo = new ManualResetEventSlim();
        proceso.OutputDataReceived += (_, e) =>
        {
            // e.Data is null at end of stream, hence the ?. test below.
            salida.Enqueue(e.Data);
            if (e.Data?.Contains("Now listening") == true) listo.Set();
        };
        proceso.BeginOutputReadLine();
        // Fail the fixture if the portal does not start listening within 30 seconds.
        Assert.True(listo.Wait(TimeSpan.FromSeconds(30)));
        // Set only once the portal is listening, so the app never targets a dead address.
        Environment.SetEnvironmentVariable("MELNOVO_PORTAL", Url);
    }

    public string Url { get; }

    // lo que el portal ha escrito: cada petición que le llega
    public string Registro => string.Join("\n", salida);

    // una dirección donde no escucha nadie
    public static string Libre()
    {
        // Port 0 lets the OS pick a free port; stopping the listener releases it for the caller.
        var escucha = new TcpListener(IPAddress.Loopback, 0);
        escucha.Start();
        var puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
        escucha.Stop();
        return $"http://127.0.0.1:{puerto}";
    }

    public void Dispose() => proceso.Kill();
}
