/*
 * Tests the library search over the Datos/Biblioteca sample tree and the result codes of NCX
 * parsing. Also tests the main window, which lists the saved default folder and follows the
 * connection state of its SocketMDO until it is closed.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using ClienteMDO;
using ClienteMDO.Properties;
using Comunicaciones;
using Xunit;

namespace Pruebas
{
    public class PruebasBiblioteca
    {
        [Fact]
        public void BuscarLibrosListaLosDaisyDeLasSubcarpetasYLosZipSinLosNcxRotos()
        {
            Biblioteca biblioteca = new Biblioteca();
            biblioteca.BuscarLibros(Ayuda.Datos("Biblioteca"));

            // Two entries are expected: the one good DAISY book and the zip, while the broken NCX
            // under roto is dropped.
            Assert.Equal(2, biblioteca.Titulos.Count);
            FicheroNavegacion libro = biblioteca.Titulos.OfType<FicheroNavegacion>().Single();
            Assert.Equal("El libro de prueba", libro.ToString());
            Assert.Equal("urn:uuid:AB-12", libro.IDLibroMDO);
            // Carpeta is the folder the NCX was read from, not the library root.
            Assert.Equal(Ayuda.Datos(Path.Combine("Biblioteca", "libro")), libro.Carpeta);
            Assert.Equal("libro.zip", biblioteca.Titulos.OfType<FileInfo>().Single().Name);
        }

        [Fact]
        public void ProcesarFicheroDistingueFicheroAusenteMalFormadoYCorrecto()
        {
            FicheroNCX ncx = new FicheroNCX();
            // The three results follow the order of the checks: existence first, then XML parsing,
            // then success.
            Assert.Equal(TRes.RES_FICHERONOENCONTRADO, ncx.ProcesarFichero(Ayuda.Datos("Biblioteca"), "no.ncx"));
            Assert.Equal(TRes.RES_FICHERONOPROCESADO, ncx.ProcesarFichero(Ayuda.Datos(Path.Combine("Biblioteca", "roto")), "roto.ncx"));
            Assert.Equal(TRes.RES_OK, ncx.ProcesarFichero(Ayuda.Datos(Path.Combine("Biblioteca", "libro")), "libro.ncx"));
            Assert.Equal("El libro de prueba", ncx.Titulo);
        }

        [Fact]
        public void LaVentanaListaLaCarpetaGuardadaYSigueLaConexionHastaCerrar()
        {
            // The setting is assigned before the window is created, so that the list shows this
            // folder.
            Settings.Default.CarpetaDefecto = Ayuda.Datos("Biblioteca");
            using (Form1 ventana = new Form1())
            {
                ventana.Show();
                ListBox lista = (ListBox)ventana.Controls.Find("lbListaLibros", true)[0];
                TextBox estado = (TextBox)ventana.Controls.Find("tbEstado", true)[0];
                Button enviar = (Button)ventana.Controls.Find("btEnviar", true)[0];
                SocketMDO socket = (SocketMDO)ventana.Controls.Find("socketMDO1", true)[0];

                // FileInfo.ToString gives the path it was built with, so GetFileName reduces the
                // zip to its name while the title passes through unchanged; sorting makes the
                // check independent of list order.
                Assert.Equal(new[] { "El libro de prueba", "libro.zip" },
                    lista.Items.Cast<object>().Select(o => Path.GetFileName(o.ToString())).OrderBy(t => t));
                Ayuda.Esperar(() => estado.Text == "Esperando conexión.");

                using (TcpClient reproductor = new TcpClient())
                {
                    reproductor.Connect(IPAddress.Loopback, 12348);
                    Ayuda.Esperar(() => estado.Text.StartsWith("Conectado con"));
                    // Being connected is not enough: send stays disabled until a book is selected.
                    Assert.False(enviar.Enabled);
                    lista.SelectedIndex = 0;
                    Assert.True(enviar.Enabled);
                }
                // Disposing the TcpClient drops the connection, and the window returns to waiting
                // and disables send again.
                Ayuda.Esperar(() => estado.Text == "Esperando conexión.");
                Assert.False(enviar.Enabled);

                ((Button)ventana.Controls.Find("btCerrar", true)[0]).PerformClick();
                Assert.False(socket.SocketActivo);
            }
        }
    }
}
