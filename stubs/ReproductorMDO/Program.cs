// Stand-in for the DAISY player (a device, not rebuilt here). It does the player's part of the
// protocol for real: it finds the PC by its UDP broadcast, connects by TCP, answers its questions
// and rebuilds what is sent under a folder that plays the player's card.
// Use: ReproductorMDO.exe CARPETA [--capacidad BYTES] [--cancelar PORCIENTO]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Comunicaciones;

namespace ReproductorMDO
{
    static class Program
    {
        const int PuertoUDP = 12346;
        const int PuertoTCP = 12348;

        static string m_Tarjeta;
        static long m_Capacidad = -1;
        static int m_Cancelar = -1;
        static NetworkStream m_Red;

        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Uso: ReproductorMDO.exe CARPETA [--capacidad BYTES] [--cancelar PORCIENTO]");
                return 2;
            }
            m_Tarjeta = Path.GetFullPath(args[0]);
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--capacidad") m_Capacidad = long.Parse(args[i + 1]);
                else if (args[i] == "--cancelar") m_Cancelar = int.Parse(args[i + 1]);
            }
            Directory.CreateDirectory(m_Tarjeta);
            if (m_Capacidad < 0) m_Capacidad = EspacioLibre(m_Tarjeta);

            // Como SocketMDO en modo cliente: el remitente del broadcast es el PC
            IPEndPoint remoto = null;
            using (UdpClient udp = new UdpClient(PuertoUDP))
            {
                udp.Receive(ref remoto);
            }
            using (TcpClient tcp = new TcpClient())
            {
                tcp.Connect(remoto.Address, PuertoTCP);
                Console.WriteLine("Conectado con " + remoto.Address);
                m_Red = tcp.GetStream();
                Atender();
            }
            Console.WriteLine("Desconectado");
            return 0;
        }

        // Espacio libre del sistema de ficheros que contiene la carpeta
        static long EspacioLibre(string carpeta)
        {
            DriveInfo unidad = null;
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                string raiz = d.RootDirectory.FullName;
                if (carpeta.StartsWith(raiz) && (unidad == null || raiz.Length > unidad.RootDirectory.FullName.Length))
                    unidad = d;
            }
            return unidad.AvailableFreeSpace;
        }

        static bool Leer(byte[] buffer, int cuantos)
        {
            int leidos = 0;
            while (leidos < cuantos)
            {
                int n = m_Red.Read(buffer, leidos, cuantos - leidos);
                if (n == 0) return false;
                leidos += n;
            }
            return true;
        }

        static void EnviarTrama(TramaMDO.TIdTrama id, byte[] datos)
        {
            byte[] trama = new byte[3 + datos.Length];
            trama[0] = (byte)id;
            trama[1] = (byte)(datos.Length >> 8);
            trama[2] = (byte)datos.Length;
            datos.CopyTo(trama, 3);
            m_Red.Write(trama, 0, trama.Length);
        }

        static void Responder(TramaMDO.TRespuesra codigo)
        {
            int c = (int)codigo;
            EnviarTrama(TramaMDO.TIdTrama.Respuesta, new byte[] { (byte)(c >> 24), (byte)(c >> 16), (byte)(c >> 8), (byte)c });
        }

        static void Atender()
        {
            byte[] cabecera = new byte[3];
            string actual = m_Tarjeta;
            FileStream fichero = null;
            bool cancelado = false;

            while (Leer(cabecera, 3))
            {
                TramaMDO.TIdTrama id = (TramaMDO.TIdTrama)cabecera[0];
                byte[] datos = new byte[(cabecera[1] << 8) | cabecera[2]];
                if (!Leer(datos, datos.Length)) break;
                string texto = Encoding.ASCII.GetString(datos);

                switch (id)
                {
                    case TramaMDO.TIdTrama.SeAceptaLibro:
                        bool existe = Directory.Exists(Path.Combine(m_Tarjeta, texto));
                        Console.WriteLine("SeAceptaLibro " + texto + (existe ? ": ya existe" : ": OK"));
                        Responder(existe ? TramaMDO.TRespuesra.RESP_EXISTELIBRO : TramaMDO.TRespuesra.RESP_OK);
                        break;
                    case TramaMDO.TIdTrama.EspacioDisponible:
                        long pedido = (uint)(datos[0] << 24 | datos[1] << 16 | datos[2] << 8 | datos[3]);
                        bool cabe = pedido <= m_Capacidad;
                        Console.WriteLine("EspacioDisponible " + pedido + (cabe ? ": OK" : ": no hay espacio"));
                        Responder(cabe ? TramaMDO.TRespuesra.RESP_OK : TramaMDO.TRespuesra.RESP_NOHAYESPACIO);
                        break;
                    case TramaMDO.TIdTrama.TituloDelLibro:
                        Console.WriteLine("TituloDelLibro " + texto);
                        break;
                    case TramaMDO.TIdTrama.CrearCarpeta:
                        actual = Path.Combine(actual, texto);
                        Directory.CreateDirectory(actual);
                        Console.WriteLine("CrearCarpeta " + texto);
                        break;
                    case TramaMDO.TIdTrama.SalirDeCarpeta:
                        actual = Path.GetDirectoryName(actual);
                        break;
                    case TramaMDO.TIdTrama.CrearFichero:
                        fichero = new FileStream(Path.Combine(actual, texto), FileMode.Create);
                        Console.WriteLine("CrearFichero " + texto);
                        break;
                    case TramaMDO.TIdTrama.TrozoFichero:
                        fichero.Write(datos, 0, datos.Length);
                        break;
                    case TramaMDO.TIdTrama.SalirDeFichero:
                        fichero.Close();
                        fichero = null;
                        break;
                    case TramaMDO.TIdTrama.PorCientoCompletado:
                        Console.WriteLine("PorCientoCompletado " + datos[0]);
                        if (m_Cancelar >= 0 && datos[0] >= m_Cancelar && !cancelado)
                        {
                            EnviarTrama(TramaMDO.TIdTrama.EnvioCancelado, new byte[0]);
                            cancelado = true;
                            Console.WriteLine("Cancelación pedida");
                        }
                        break;
                    case TramaMDO.TIdTrama.EnvioCompletado:
                    case TramaMDO.TIdTrama.EnvioCancelado:
                        if (fichero != null) fichero.Close();
                        fichero = null;
                        actual = m_Tarjeta;
                        cancelado = false;
                        Console.WriteLine(id.ToString());
                        break;
                }
            }
            if (fichero != null) fichero.Close();
        }
    }
}
