/*
 * Gathers the server process's standard output under a lock, so that Imprimio can wait for text to
 * appear in it. Direccion is fixed once, so Reiniciar starts the new process on the same address:
 * clients keep their address but lose their sessions and the tables.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace KGnRltraBD.Tests {
  // Starts the stand-in server of stubs/KGnRltraWCF with Mono on a free loopback port.
  public class Servidor : IDisposable {
    public string Direccion { get; } = "localhost:" + PuertoLibre();
    private readonly StringBuilder g_salida = new StringBuilder();
    private Process g_proceso;

    public Servidor() {
      Iniciar();
    }

    /// <summary>
    /// Binding port 0 lets the system pick a free loopback port, which is then released so the
    /// server can bind it.
    /// </summary>
    public static int PuertoLibre() {
      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return puerto;
    }

    private void Iniciar() {
      // Clearing first keeps Imprimio("escuchando") from matching the previous process's output
      // after a restart.
      lock (g_salida) g_salida.Clear();
      // The executable path comes from the test output folder, with the project folder and the
      // target framework folder swapped.
      string exe = AppContext.BaseDirectory.Replace("tests/KGnRltraBD.Tests", "stubs/KGnRltraWCF").Replace("net10.0", "net48") + "KGnRltraWCF.exe";
      // Redirected standard input stays open, so the server's Console.In.ReadToEnd blocks and the
      // server keeps running until it is killed.
      g_proceso = Process.Start(new ProcessStartInfo("mono", exe + " " + Direccion + " KGnRltraWCF") {
        RedirectStandardInput = true, RedirectStandardOutput = true
      });
      g_proceso.OutputDataReceived += (sender, e) => { lock (g_salida) g_salida.AppendLine(e.Data); };
      g_proceso.BeginOutputReadLine();
      Assert.True(Imprimio("escuchando"), "the stand-in server did not start");
    }

    public bool Imprimio(string texto) {
      // Polls for up to one minute and gives false if the text never appears.
      return SpinWait.SpinUntil(() => { lock (g_salida) return g_salida.ToString().Contains(texto); }, TimeSpan.FromMinutes(1));
    }

    public void Reiniciar() {
      Dispose();
      Iniciar();
    }

    public void Dispose() {
      g_proceso.Kill();
      g_proceso.WaitForExit();
    }
  }
}
