using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace MelnoVo.Tests
{
    // el portal de pruebas (stubs/HrPortal) en un puerto libre de 127.0.0.1, y la app apuntando a él
    public sealed class Portal : IDisposable
    {
        readonly Process proceso;
        readonly List<string> salida = new();

        public Portal()
        {
            Url = Libre();
            proceso = Process.Start(new ProcessStartInfo("dotnet", $"HrPortal.dll --urls {Url}") { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true });
            var listo = new ManualResetEventSlim();
            proceso.OutputDataReceived += (_, e) =>
            {
                lock (salida) salida.Add(e.Data);
                if (e.Data?.Contains("Now listening") == true) listo.Set();
            };
            proceso.BeginOutputReadLine();
            Assert.True(listo.Wait(TimeSpan.FromSeconds(30)));
            Environment.SetEnvironmentVariable("MELNOVO_PORTAL", Url);
        }

        public string Url { get; }

        // lo que el portal ha registrado: una línea por petición
        public string Registro
        {
            get { lock (salida) return string.Join("\n", salida); }
        }

        // una dirección donde no escucha nadie
        public static string Libre()
        {
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            var puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return $"http://127.0.0.1:{puerto}";
        }

        public void Dispose() => proceso.Kill();
    }
}
