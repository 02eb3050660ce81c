using System.Diagnostics;
using System.IO;
using System.Linq;
using ClienteMDO;
using Comunicaciones;
using Xunit;

namespace Pruebas
{
    public class PruebasEnvio
    {
        // Como Form1: el libro sale de la biblioteca, se prepara y DlgProgreso lo envía hasta cerrarse
        static string Enviar(Envio envio, string tarjeta, string opciones)
        {
            Process reproductor = Ayuda.Reproductor(tarjeta, opciones);
            SocketMDO socket = new SocketMDO();
            socket.SocketActivo = true;
            Ayuda.Esperar(() => socket.Conectado);

            Assert.Equal(1, envio.PrepararEnvio(socket));
            DlgProgreso dialogo = new DlgProgreso(envio, socket);
            dialogo.Show();
            Ayuda.Esperar(() => dialogo.IsDisposed);

            string salida = "", linea;
            do
            {
                linea = reproductor.StandardOutput.ReadLine();
                salida += linea + "\n";
            } while (linea != null && linea != "EnvioCompletado" && linea != "EnvioCancelado");

            // Cierra primero el reproductor, para que el puerto TCP quede libre para la prueba siguiente
            reproductor.Kill();
            Ayuda.Esperar(() => !socket.Conectado);
            socket.SocketActivo = false;
            return salida;
        }

        static T Libro<T>()
        {
            Biblioteca biblioteca = new Biblioteca();
            biblioteca.BuscarLibros(Ayuda.Datos("Biblioteca"));
            return biblioteca.Titulos.OfType<T>().Single();
        }

        static void AssertMismosBytes(string original, string copia)
        {
            Assert.Equal(File.ReadAllBytes(original), File.ReadAllBytes(copia));
        }

        [Fact]
        public void UnLibroDaisyLlegaEnteroBajoSuNombreCodificado()
        {
            FicheroNavegacion libro = Libro<FicheroNavegacion>();
            string tarjeta = Ayuda.CarpetaTemporal();

            string salida = Enviar(new EnvioLibroDaisy(libro), tarjeta, "");

            Assert.Contains("TituloDelLibro El libro de prueba", salida);
            Assert.Contains("EnvioCompletado", salida);
            string copia = Path.Combine(tarjeta, "urn3auuid3aab2d12");
            Assert.Equal(new[] { Path.Combine(copia, "audio") }, Directory.GetDirectories(copia));
            foreach (string fichero in new[] { "libro.ncx", "c.smil", Path.Combine("audio", "a.mp3") })
            {
                AssertMismosBytes(Path.Combine(libro.Carpeta, fichero), Path.Combine(copia, fichero));
            }
        }

        [Fact]
        public void UnLibroZipLlegaEnteroPidiendoDosComaSeisVecesSuTamanio()
        {
            FileInfo zip = Libro<FileInfo>();
            string tarjeta = Ayuda.CarpetaTemporal();

            string salida = Enviar(new EnvioLibroZip(zip), tarjeta, "");

            Assert.Contains("EspacioDisponible 156", salida);
            Assert.Contains("EnvioCompletado", salida);
            AssertMismosBytes(zip.FullName, Path.Combine(tarjeta, "libro.zip"));
        }

        [Fact]
        public void UnEnvioCanceladoTerminaConLaTramaDeCancelacion()
        {
            string tarjeta = Ayuda.CarpetaTemporal();
            EnvioLibroDaisy envio = new EnvioLibroDaisy(Libro<FicheroNavegacion>());
            envio.EnvioCancelado = true;

            string salida = Enviar(envio, tarjeta, "");

            Assert.Contains("EnvioCancelado", salida);
            Assert.DoesNotContain("EnvioCompletado", salida);
            Assert.DoesNotContain("PorCientoCompletado", salida);
        }

        [Fact]
        public void LaCancelacionDelReproductorDetieneElEnvio()
        {
            string tarjeta = Ayuda.CarpetaTemporal();
            string zip = Path.Combine(Ayuda.CarpetaTemporal(), "grande.zip");
            File.WriteAllBytes(zip, new byte[50000000]);

            string salida = Enviar(new EnvioLibroZip(new FileInfo(zip)), tarjeta, "--cancelar 1");

            Assert.Contains("EnvioCancelado", salida);
            Assert.DoesNotContain("EnvioCompletado", salida);
            Assert.True(new FileInfo(Path.Combine(tarjeta, "grande.zip")).Length < 50000000);
            Directory.Delete(tarjeta, true);
            Directory.Delete(Path.GetDirectoryName(zip), true);
        }

        [Fact]
        public void ElModoClienteEncuentraAlServidorPorSuBroadcastYRecibeSusTramas()
        {
            SocketMDO servidor = new SocketMDO();
            SocketMDO cliente = new SocketMDO();
            cliente.ModoCliente = true;
            TramaMDO.TIdTrama recibida = TramaMDO.TIdTrama.PrimerComando;
            bool conectado = false;
            cliente.OnConectado += s => conectado = true;
            cliente.OnTramaLeida += (s, trama) => recibida = trama.Id;

            servidor.SocketActivo = true;
            cliente.SocketActivo = true;
            Ayuda.Esperar(() => conectado && servidor.Conectado);

            TramaOutputMDO titulo = new TramaOutputMDO();
            titulo.PrepararTituloDelLibro("Hola");
            servidor.EnviarTrama(titulo);
            Ayuda.Esperar(() => recibida == TramaMDO.TIdTrama.TituloDelLibro);

            cliente.SocketActivo = false;
            Ayuda.Esperar(() => !servidor.Conectado);
            servidor.SocketActivo = false;
        }
    }
}
