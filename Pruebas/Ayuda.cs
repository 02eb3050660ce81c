using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Comunicaciones;
using Xunit;

// Las pruebas con SocketMDO usan puertos fijos: una cada vez
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pruebas
{
    static class Ayuda
    {
        public static string Datos(string nombre)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Datos", nombre);
        }

        public static string CarpetaTemporal()
        {
            string carpeta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(carpeta);
            return carpeta;
        }

        // Atiende los eventos de los controles hasta que se cumple la condición
        public static void Esperar(Func<bool> condicion)
        {
            DateTime limite = DateTime.Now.AddSeconds(30);
            while (!condicion())
            {
                Assert.True(DateTime.Now < limite, "Tiempo de espera agotado");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        // Un SocketMDO en modo servidor que ya espera la conexión del reproductor
        public static SocketMDO Servidor()
        {
            SocketMDO socket = new SocketMDO();
            bool esperando = false;
            socket.OnEsperandoConexion += s => esperando = true;
            socket.SocketActivo = true;
            Esperar(() => esperando);
            return socket;
        }

        // El reproductor de stubs/ como otro proceso: su salida dice qué tramas recibió
        public static Process Reproductor(string tarjeta, string opciones)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono",
                "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReproductorMDO.exe") + "\" \"" + tarjeta + "\" " + opciones);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            return Process.Start(info);
        }
    }
}
