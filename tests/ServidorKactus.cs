/*
 * Runs the server executable under mono on a free loopback port and stops it when the class
 * fixture is disposed; a test can call Detener and Iniciar to restart it at the same address.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace KAcRplanTests
{
    /// <summary>
    /// Arranca el stand-in del servidor de aplicaciones bajo mono en un puerto libre de localhost
    /// </summary>
    public class ServidorKactus : IDisposable
    {
        public readonly string Direccion;
        Process proceso;

        public ServidorKactus()
        {
            // Port 0 lets the system pick a free port, which is released at once so the server can
            // bind it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Direccion = "127.0.0.1:" + ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            // The executable path comes from the assembly's "Servidor" metadata; Single throws if
            // that key is missing or repeated.
            string exe = typeof(ServidorKactus).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "Servidor").Value;
            proceso = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Direccion + " KAcRplan") { RedirectStandardOutput = true });
            // Waits for the first line the server prints after opening its host, so no test calls
            // it before it listens.
            proceso.StandardOutput.ReadLine();
        }

        public void Detener()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }

        public void Dispose()
        {
            Detener();
        }
    }
}
