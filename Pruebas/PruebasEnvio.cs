/*
 * End-to-end tests of sending books. Enviar runs the stub player as a separate process writing
 * into a card folder, connects a server SocketMDO, prepares the send and lets DlgProgreso carry it
 * out, then returns what the player printed. Other tests drive SocketMDO through a raw TcpClient
 * or UdpClient to check how it handles silence, disconnection, failing sends and stray datagrams,
 * and EnvioDePrueba lets a test decide what a queued send does.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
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
            // Esperar keeps pumping window messages while it polls, so the dialog below gets its
            // Shown event and can close.
            Ayuda.Esperar(() => socket.Conectado);

            // A result of 1 means the send is ready; the tests below show 0 when the player does
            // not answer.
            Assert.Equal(1, envio.PrepararEnvio(socket));
            DlgProgreso dialogo = new DlgProgreso(envio, socket);
            dialogo.Show();
            // Closing a form shown modelessly disposes it, so IsDisposed marks the end of the
            // send.
            Ayuda.Esperar(() => dialogo.IsDisposed);

            // The player's output is read until it reports either end of the send, or until its
            // stream ends and ReadLine returns null.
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
            // The copy's folder name is the book id lower-cased, with ':' written as 3a and '-' as
            // 2d.
            string copia = Path.Combine(tarjeta, "urn3auuid3aab2d12");
            // Only the audio subfolder may exist, so no stray folder is created on the card.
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

            // 156 is 2.6 times the sample zip's size of 60 bytes, the space the player is asked
            // for.
            Assert.Contains("EspacioDisponible 156", salida);
            Assert.Contains("EnvioCompletado", salida);
            AssertMismosBytes(zip.FullName, Path.Combine(tarjeta, "libro.zip"));
        }

        [Fact]
        public void SinRespuestaDelReproductorNoSeEnviaNada()
        {
            // Servidor returns only after the socket reports it is waiting, so the connect below
            // finds it listening.
            SocketMDO socket = Ayuda.Servidor();
            using (TcpClient reproductor = new TcpClient())
            {
                reproductor.Connect(IPAddress.Loopback, 12348);
                Ayuda.Esperar(() => socket.Conectado);
                // Acepta el libro y se va sin decir si hay espacio
                Task.Run(() =>
                {
                    NetworkStream red = reproductor.GetStream();
                    byte[] pregunta = new byte[100];
                    red.Read(pregunta, 0, pregunta.Length);
                    // This is a Respuesta frame: the id, a two-byte payload length of 4, then a
                    // four-byte code.
                    red.Write(new byte[] { (byte)TramaMDO.TIdTrama.Respuesta, 0, 4, 0, 0, 0, 0 }, 0, 7);
                    red.Read(pregunta, 0, pregunta.Length);
                    reproductor.Close();
                });
                // La desconexión acaba la espera de la respuesta sin agotar su tiempo
                Stopwatch reloj = Stopwatch.StartNew();
                Assert.Equal(0, new EnvioLibroDaisy(Libro<FicheroNavegacion>()).PrepararEnvio(socket));
                Assert.True(reloj.ElapsedMilliseconds < 5000);
            }

            // With no player connected, both kinds of send fail to prepare and return 0.
            Assert.Equal(0, new EnvioLibroDaisy(Libro<FicheroNavegacion>()).PrepararEnvio(socket));
            Assert.Equal(0, new EnvioLibroZip(Libro<FileInfo>()).PrepararEnvio(socket));
            socket.SocketActivo = false;
        }

        [Fact]
        public void UnEnvioCanceladoTerminaConLaTramaDeCancelacion()
        {
            string tarjeta = Ayuda.CarpetaTemporal();
            EnvioLibroDaisy envio = new EnvioLibroDaisy(Libro<FicheroNavegacion>());
            // Cancelling before the dialog starts the send yields only the cancel frame, with no
            // progress frames.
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
            // A 50,000,000-byte zip is large enough that the player's cancellation arrives before
            // the transfer ends.
            File.WriteAllBytes(zip, new byte[50000000]);

            // The --cancelar option asks the stub player to cancel from its own side.
            string salida = Enviar(new EnvioLibroZip(new FileInfo(zip)), tarjeta, "--cancelar 1");

            Assert.Contains("EnvioCancelado", salida);
            Assert.DoesNotContain("EnvioCompletado", salida);
            // A copy shorter than the source proves the transfer stopped partway.
            Assert.True(new FileInfo(Path.Combine(tarjeta, "grande.zip")).Length < 50000000);
            Directory.Delete(tarjeta, true);
            Directory.Delete(Path.GetDirectoryName(zip), true);
        }

        /// <summary>
        /// A send whose preparation always succeeds and whose processing runs the supplied delegate
        /// with the socket, so a test chooses what the queued send does.
        /// </summary>
        class EnvioDePrueba : Envio
        {
            Func<SocketMDO, int> m_Proceso;
            public EnvioDePrueba(Func<SocketMDO, int> proceso) { m_Proceso = proceso; }
            public override string Titulo { get { return ""; } }
            public override int Length { get { return 0; } }
            public override int Completado { get { return 0; } }
            public override int PrepararEnvio(SocketMDO comunicaciones) { return 1; }
            public override int ProcesarEnvio(SocketMDO comunicaciones) { return m_Proceso(comunicaciones); }
        }

        [Fact]
        public void ElServidorEntregaCadaTramaLeidaYHaceCadaEnvioPuestoEnCola()
        {
            SocketMDO socket = Ayuda.Servidor();
            List<TramaMDO.TIdTrama> leidas = new List<TramaMDO.TIdTrama>();
            socket.OnTramaLeida += (s, trama) => leidas.Add(trama.Id);
            using (TcpClient reproductor = new TcpClient())
            {
                reproductor.Connect(IPAddress.Loopback, 12348);
                Ayuda.Esperar(() => socket.Conectado);
                NetworkStream red = reproductor.GetStream();
                // The read timeout keeps the blocking Read below from hanging the test if no frame
                // arrives.
                red.ReadTimeout = 30000;

                // Una cancelación sin envío en curso y dos tramas más, en una sola escritura
                red.Write(new byte[] { (byte)TramaMDO.TIdTrama.EnvioCancelado, 0, 0,
                    (byte)TramaMDO.TIdTrama.TituloDelLibro, 0, 1, 65, (byte)TramaMDO.TIdTrama.CrearCarpeta, 0, 1, 66 }, 0, 11);
                // The eleven bytes above hold a cancel frame with an empty payload and two frames
                // with one-byte payloads, so the server must split frames that arrived in a single
                // read.
                Ayuda.Esperar(() => leidas.Count == 2);
                // The cancel frame, which arrives with no send in progress, is not reported; only
                // the other two are, in order.
                Assert.Equal(new[] { TramaMDO.TIdTrama.TituloDelLibro, TramaMDO.TIdTrama.CrearCarpeta }, leidas.ToArray());

                // Un envío que falla se avisa como cancelado, y el que se puso en cola mientras tanto se hace
                bool segundoHecho = false;
                Envio segundo = new EnvioDePrueba(s => { segundoHecho = true; return 0; });
                // The failing send queues the second one before throwing, so the test covers a
                // queue that grows while a send is being processed.
                socket.Enviar(new EnvioDePrueba(s => { s.Enviar(segundo); throw new IOException(); }));
                byte[] cancelacion = new byte[3];
                // These three bytes are the cancel frame the server writes when a send throws.
                red.Read(cancelacion, 0, 3);
                Assert.Equal((byte)TramaMDO.TIdTrama.EnvioCancelado, cancelacion[0]);
                Ayuda.Esperar(() => segundoHecho);
            }
            Ayuda.Esperar(() => !socket.Conectado);
            socket.SocketActivo = false;
        }

        [Fact]
        public void ElModoClienteEncuentraAlServidorPorSuBroadcastYRecibeSusTramas()
        {
            SocketMDO servidor = new SocketMDO();
            SocketMDO cliente = new SocketMDO();
            cliente.ModoCliente = true;
            // PrimerComando serves as "nothing received", since PruebasTramas shows it is rejected
            // as a frame id.
            TramaMDO.TIdTrama recibida = TramaMDO.TIdTrama.PrimerComando;
            bool conectado = false;
            int esperandoCliente = 0, esperandoServidor = 0;
            cliente.OnConectado += s => conectado = true;
            cliente.OnTramaLeida += (s, trama) => recibida = trama.Id;
            cliente.OnEsperandoConexion += s => esperandoCliente++;
            servidor.OnEsperandoConexion += s => esperandoServidor++;

            // Un aviso de quien no acepta la conexión deja al cliente esperando otro
            cliente.SocketActivo = true;
            Ayuda.Esperar(() => esperandoCliente == 1);
            using (UdpClient aviso = new UdpClient())
            {
                // A 4-byte datagram from a sender with no listening server makes the client count
                // a second wait instead of connecting.
                aviso.Send(new byte[4], 4, new IPEndPoint(IPAddress.Loopback, 12346));
            }
            Ayuda.Esperar(() => esperandoCliente == 2);
            cliente.SocketActivo = false;

            // Apagado y encendido seguidos, el servidor vuelve a esperar
            servidor.SocketActivo = true;
            Ayuda.Esperar(() => esperandoServidor == 1);
            servidor.SocketActivo = false;
            // Turning the server off and on again must restart its wait, which is counted here as
            // a second OnEsperandoConexion.
            servidor.SocketActivo = true;
            Ayuda.Esperar(() => esperandoServidor == 2);
            cliente.SocketActivo = true;
            // Only now, with a server waiting, does the client find it and both sides report the
            // connection.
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
