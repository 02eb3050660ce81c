using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Threading;


namespace Comunicaciones
{
    /**
     *  Clase que escucha/envía la existencia de sockets ethernet mediante
     *  la herramienta TCP/IP
     * 
     *  Esta clase encapsula toda la funcionalidad del protocolo TCP/IP
     *  donde descubre/envía la existencia de dispositivos, establece conexiones
     *  y cierra las mismas.
     * 
     *  Sólo la parte servidora o cliente está en el IU del programa.
     * 
     *  Se usa AsyncCallback para eventos en espera de datos y un thread para los 
     *  eventos del socket (conexión/desconección de clientes, por ejemplo)
     * */
    public partial class SocketMDO : UserControl
    {
        public delegate void EventoSinParametros(SocketMDO sender);

        public event EventoSinParametros OnEsperandoConexion;
        public event EventoSinParametros OnPorcentajeCompletado;
        public event EventoSinParametros OnConectado;
        public event EventoSinParametros OnEnvioCompletado;

        public delegate void EventoTramaLeida(SocketMDO sender, TramaInputMDO tramaLeida);
        public event EventoTramaLeida OnTramaLeida;


        private enum TEstado
        {
            Desconectado,
            EsperandoAEstarConectado,
            Conectado,
            Terminado,
        }


        private enum TNotificaciones
        {
            EsperandoConexion,
            Conectado,
            EsperandoIdentificacion,
            Terminado,
            EnvioCompletado,
            ConectadoComoCliente,
            PorcentajeCompletado,
            TramaDisponible,
        }

        // Tamaño de espera. Sólo para facilitar la parada
        // una vez se ha decidido terminar
        const int SleepTime = 500;  // 0.5 Segundos

        // Tiempo máximo de espera de una respuesta del otro extremo
        const int TiempoRespuesta = 10000;  // 10 Segundos

        

        private TEstado m_EstadoActual;

        
        // Variables relacionadas con la parte del socket
        private int m_PuertoTCP = 12348;   // Por defecto
        private int m_PuertoUDP = 12346;   // Por defecto

        private TcpListener m_TCPServer = null;
        private TcpClient m_TCPClient = null;
        
        private Socket m_TCPSocket = null;
        private UdpClient m_SocketUDP = null;

        private bool m_bModoServidor = true;
        private IPEndPoint m_remoteEP = null;

        /* Variable para gestionar los asyncCallback */
        const int Mask_TCPListener = 1<<0;
        const int Mask_TCPClient = 1<<1;
        const int Mask_TCPSocket = 1<<2;
        const int Mask_UDPClient = 1<<3;
        const int Mask_SocketsAll = 0xff;


        private AutoResetEvent m_WaitForEvent = new AutoResetEvent(false);
        private AutoResetEvent m_RespuestaDisponible = new AutoResetEvent(false);

        IPAddress m_LocalAddress = null;
        byte[] m_AddressBytes;

        // Tamaño del buffer
        const int TamBuffer = 25006;
        TramaInputMDO m_TramaInput = new TramaInputMDO();
        TramaInputMDO m_TramaRespuesta = null;
        ConcurrentQueue<TramaInputMDO> m_TramasLeidas = new ConcurrentQueue<TramaInputMDO>();
        byte[] m_BufferInput = new byte[TamBuffer];
        AsyncCallback m_BytesLeidosCallback;
        int m_NumBytesLeidos;

        Envio m_EnvioARealizar = null;
        

        // Flags para controlar el estado de la aplicación
        private bool m_SocketActivo = false;
        
        public SocketMDO()
        {
            InitializeComponent();
            m_BytesLeidosCallback = new AsyncCallback(BytesLeidos);
        }


        /// <summary>
        /// Puerto de conexión usado por las comunicaciones
        /// </summary>
        public int PuertoTCP
        {
            get { return m_PuertoTCP; }
            // Ports and mode can be changed only while disconnected, since the sockets are built
            // from them when leaving Desconectado.
            set { if ( this.DesignMode || m_EstadoActual == TEstado.Desconectado  ) m_PuertoTCP = value;}
        }


        /// <summary>
        /// Puerto de conexión usado por las comunicaciones
        /// </summary>
        public int PuertoUDP
        {
            get { return m_PuertoUDP; }
            set { if ( this.DesignMode || m_EstadoActual == TEstado.Desconectado  ) m_PuertoUDP = value; }
        }


        /// <summary>
        /// Indica si el modo online es modo SERVIDOR
        /// </summary>
        public bool ModoServidor
        {
           get { return m_bModoServidor; }
           set { if ( this.DesignMode || m_EstadoActual == TEstado.Desconectado ) m_bModoServidor = value; }
        }


        /// <summary>
        /// Indica si el modo online es modo CLIENTE
        /// </summary>
        public bool ModoCliente
        {
           get { return !m_bModoServidor; }
           set { if ( this.DesignMode || m_EstadoActual == TEstado.Desconectado ) m_bModoServidor = !value; }
        }
        public bool SocketActivo
        {
            get { return m_SocketActivo; }
            set
            {
                // Starting or stopping happens only on a real change, so setting the same value
                // twice does not launch the worker twice.
                if (m_SocketActivo != value)
                {
                    m_SocketActivo = value;
                    if (m_SocketActivo)
                    {
                        Iniciar();
                    }
                    else
                    {
                        Parar();
                    }
                }
            }
        }


        // Funcionalidades
        private void Iniciar()
        {
            // Obtener la dirección local
            IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());
            // Keeps the last IPv4 address found; with no IPv4 address m_LocalAddress stays null
            // and GetAddressBytes throws.
            foreach (IPAddress ip in hostEntry.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    m_LocalAddress = ip;
                }
            }

            m_AddressBytes = m_LocalAddress.GetAddressBytes();

            // Arrancar el servicio de comunicaiones                       
            m_EstadoActual = TEstado.Desconectado;

            /* Lanzar el thread */
            // A worker that has not ended yet after a Parar goes on as the worker; one that has
            // ended is started again by bgWorkerCompleted.
            if (!bgWorker.IsBusy)
            {
                bgWorker.RunWorkerAsync();
            }
        }

        private void Parar()
        {
            // Terminado must be set before closing sockets so pending callbacks that check the
            // state return early, and the Set wakes a worker blocked in WaitOne so the loop can
            // exit. The notification goes first: a worker that sees Terminado ends, and a report
            // after that throws.
            Notificar (TNotificaciones.Terminado);
            m_EstadoActual = TEstado.Terminado;
            CerrarSockets(Mask_SocketsAll);
            m_WaitForEvent.Set();

        }

        #region bgWorker
        private void bgWorkerProc(object sender, DoWorkEventArgs e)
        {
            // Each state handler either blocks on m_WaitForEvent or returns quickly, so the loop
            // spins only through these waits.
            while (m_EstadoActual != TEstado.Terminado)
            {
                switch (m_EstadoActual)
                {
                    case TEstado.Desconectado:
                        {
                            TratarEstadoDesconectado();
                            break;
                        }
                    case TEstado.EsperandoAEstarConectado:
                        {
                            TratarEstadoEsperandoAEstarConectado();
                            break;
                        }
                    case TEstado.Conectado:
                        {
                            TratarEstadoConectado();
                            break;
                        }
                }


            }
            
            /* Cerrar todos los sockets */
            CerrarSockets(Mask_SocketsAll);
        }

        private void bgWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The socket was switched on again while the worker was ending
            if (m_SocketActivo && e.Error == null)
            {
                bgWorker.RunWorkerAsync();
            }
        }


        /// <summary>
        /// Función que procesa las notificaciones recibidas desde el thread
        /// de escucha/envío de peticiones en la red
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bgWorkerReportProgress(object sender, ProgressChangedEventArgs e)
        {
            switch ((TNotificaciones)e.UserState)
            {
                case TNotificaciones.Conectado:
                    {
                        // m_remoteEP is set before the Conectado notification is queued, in both
                        // server and client mode.
                        tbEstado.Text = "Conectado con " + m_remoteEP.Address;
                        if (OnConectado != null) OnConectado(this);
                        break;
                    }
                case TNotificaciones.EsperandoConexion:
                    {
                        tbEstado.Text = "Esperando conexión.";
                        if (OnEsperandoConexion != null) OnEsperandoConexion(this);
                        break;
                    }
                case TNotificaciones.Terminado:
                    {
                        tbEstado.Text = "";
                        break;
                    }
                case TNotificaciones.TramaDisponible:
                    {
                        // Each notification takes its own frame, in the order they were read.
                        TramaInputMDO tramaLeida;
                        m_TramasLeidas.TryDequeue(out tramaLeida);
                        if (OnTramaLeida != null) OnTramaLeida(this, tramaLeida);
                        break;
                    }
                case TNotificaciones.EnvioCompletado:
                    {
                        if (OnEnvioCompletado != null) OnEnvioCompletado(this);
                        break;
                    }
                case TNotificaciones.PorcentajeCompletado:
                    {
                        if (OnPorcentajeCompletado != null) OnPorcentajeCompletado(this);
                        break;
                    }
                    // Notificaciones no tratadas
                case TNotificaciones.EsperandoIdentificacion:
                case TNotificaciones.ConectadoComoCliente:
                default:
                    {
                        break;
                    }

            }
        }
        #endregion

        #region Estados
        private void TratarEstadoDesconectado()
        {
            // Changing state first means that a connection callback arriving during setup already
            // sees EsperandoAEstarConectado.
            if (m_EstadoActual != TEstado.Desconectado)
            {
                return;
            }
            /* Preparar los sockets para modo Servidor/Cliente */
            m_EstadoActual = TEstado.EsperandoAEstarConectado;

            if (m_bModoServidor)
            {
                m_TCPServer = new TcpListener(m_LocalAddress, m_PuertoTCP);
                m_SocketUDP = new System.Net.Sockets.UdpClient();
                // Conectar siempre a la dirección de BroadCast
                m_SocketUDP.Connect(System.Net.IPAddress.Broadcast, PuertoUDP);

                // Backlog of 1: only one peer is accepted per session.
                m_TCPServer.Start(1);
                m_TCPServer.BeginAcceptTcpClient(new AsyncCallback(ConexionRecibida), this);
            }
            else
            {
                m_SocketUDP = new System.Net.Sockets.UdpClient(PuertoUDP);

                // Esperar por las respuestas del socket UDP por el puerto especificado.
                m_SocketUDP.BeginReceive(new AsyncCallback(ConexionRecibida), this);
            }

            Notificar(TNotificaciones.EsperandoConexion);
        }


        // Se usa para las dos partes, la cliente y la servidora
        private void ConexionRecibida(System.IAsyncResult asyncResult)
        {
            // Chequear que no se ha producido una parada
            if (m_EstadoActual != TEstado.EsperandoAEstarConectado)
            {
                return;
            }

            // Notificar que hay conexión...
            m_EstadoActual = TEstado.Conectado;
            if (m_bModoServidor)
            {
                m_TCPClient = m_TCPServer.EndAcceptTcpClient(asyncResult);
                
                // Obtener el socket y...
                m_TCPSocket= m_TCPClient.Client;

                // Guardar el extremo remoto
                m_remoteEP = (System.Net.IPEndPoint)m_TCPSocket.RemoteEndPoint;

                // Cerrar sockets innecesarios
                CerrarSockets(Mask_TCPListener + Mask_UDPClient);
            }
            else
            {
                // The UDP datagram's sender becomes the TCP address to connect to; its content is
                // not read.
                m_SocketUDP.EndReceive(asyncResult, ref m_remoteEP);
                CerrarSockets(Mask_UDPClient);

                m_TCPClient = new TcpClient();
                try
                {
                    m_TCPClient.Connect(m_remoteEP.Address, m_PuertoTCP);
                }
                catch (SocketException)
                {
                    // Nobody accepts at the sender: back to waiting for a broadcast
                    DesconectarDeRemoto();
                    return;
                }
                m_TCPSocket = m_TCPClient.Client;
            }
            m_TCPSocket.BeginReceive(m_BufferInput, 0, TamBuffer, SocketFlags.None, m_BytesLeidosCallback, this);

            /* Notificar al GUI que hay conexión */
            Notificar(TNotificaciones.Conectado);
            // Wakes the worker from its waiting state so it moves to the Conectado handler.
            m_WaitForEvent.Set();
        }
        private void TratarEstadoEsperandoAEstarConectado()
        {
            if (m_EstadoActual != TEstado.EsperandoAEstarConectado)
            {
                return;
            }

            if (m_bModoServidor)
            {
                // A connection arriving meanwhile closes the UDP socket on another thread
                UdpClient socketUDP = m_SocketUDP;
                if (socketUDP != null)
                {
                    try
                    {
                        socketUDP.Send(m_AddressBytes, m_AddressBytes.Length);  // Enviar por BroadCast la dirección local
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
                // The server rebroadcasts its address every SleepTime until a client connects or
                // the wait is released.
                m_WaitForEvent.WaitOne(SleepTime); // Esperar un tiempo para poder afinar más el broadcast
            }
            else
            {
                // Esperar a que alguien nos envíe la dirección IP
                m_WaitForEvent.WaitOne();
            }
        }

        private void BytesLeidos(System.IAsyncResult asyncResult)
        {
            int i;
            try
            {
                if (m_EstadoActual == TEstado.Conectado)
                {

                    m_NumBytesLeidos = m_TCPSocket.EndReceive(asyncResult);
                    // Zero bytes read means the peer closed the connection; the state returns to
                    // Desconectado and setup starts again.
                    if (m_NumBytesLeidos == 0)
                    {
                        DesconectarDeRemoto();
                        return;
                    }

                    for (i = 0; i < m_NumBytesLeidos; i++)
                    {
                        m_TramaInput.ProcesarByte(m_BufferInput[i]);
                        if (m_TramaInput.TramaCompleta)
                        {

                            // Responses are taken by a thread blocked in EnviarTramaYEsperar and
                            // are not sent to the UI.
                            if (m_TramaInput.Id == TramaMDO.TIdTrama.Respuesta)
                            {
                                m_TramaRespuesta = m_TramaInput;
                                m_RespuestaDisponible.Set();
                            }
                            else if (m_TramaInput.Id == TramaMDO.TIdTrama.EnvioCancelado)
                            {
                                // Cancellation only raises a flag, which ProcesarEnvio is expected
                                // to check while it sends. With no send under way there is nothing
                                // to cancel.
                                Envio envio = m_EnvioARealizar;
                                if (envio != null)
                                {
                                    envio.EnvioCancelado = true;
                                }
                            }
                            else
                            {
                                m_TramasLeidas.Enqueue(m_TramaInput);
                                Notificar(TNotificaciones.TramaDisponible);
                            }
                            // The next bytes go to a new parser, so each frame read keeps its own
                            // object.
                            m_TramaInput = new TramaInputMDO();
                        }
                    }

                    /* Si estamos conectados volvemos a para el siguiente paquete */
                    m_TCPSocket.BeginReceive(m_BufferInput, 0, TamBuffer, SocketFlags.None, m_BytesLeidosCallback, this);
                }
            }
            catch (Exception)
            {
                DesconectarDeRemoto();
            }

        }
        private void TratarEstadoConectado()
        {
            Envio envio = m_EnvioARealizar;
            if (envio != null)
            {
                // The send runs on the worker thread, so the UI stays responsive while large books
                // are sent.
                try
                {
                    envio.ProcesarEnvio(this);
                }
                catch (Exception)
                {
                    // A send that fails (a file that can't be read, a lost connection) ends as a
                    // cancelled one, and the worker goes on.
                    TramaOutputMDO tramaCancelar = new TramaOutputMDO();
                    tramaCancelar.PrepaparCancelar();
                    try
                    {
                        Enviar(tramaCancelar);
                    }
                    catch (Exception)
                    {
                    }
                }
                // A send queued while this one ran stays queued.
                Interlocked.CompareExchange(ref m_EnvioARealizar, null, envio);
                Notificar(TNotificaciones.EnvioCompletado);
            }
            else
            {
                // Ahora a esperar...
                m_WaitForEvent.WaitOne();
            }
        }
        #endregion

        #region Notificaciones
        public void NotificarPorcentaje()
        {
            bgWorker.ReportProgress(0, TNotificaciones.PorcentajeCompletado);
        }
        private void Notificar(TNotificaciones unaNotificacion)
        {
            bgWorker.ReportProgress(0, unaNotificacion);
        }
        #endregion


        private void CerrarSockets(int Mask)
        {
            // Each socket is closed only when its bit is in Mask; Mask_SocketsAll has every bit
            // set.
            if (m_TCPServer != null && ((Mask & Mask_TCPListener) != 0))
            {
                m_TCPServer.Stop();
                m_TCPServer = null;
            }

            if (m_TCPSocket != null && ((Mask & Mask_TCPSocket) != 0))
            {
                m_TCPSocket.Close();
                m_TCPSocket = null;
            }

            if (m_TCPClient != null && ((Mask & Mask_TCPClient) != 0))
            {
                m_TCPClient.Close();
                m_TCPClient = null;
            }
            if (m_SocketUDP != null && ((Mask & Mask_UDPClient) != 0))
            {
                m_SocketUDP.Close();
                m_SocketUDP = null;
            }

        }
        private void DesconectarDeRemoto()
        {
            CerrarSockets(Mask_SocketsAll);

            m_EstadoActual = TEstado.Desconectado;
            m_WaitForEvent.Set();
            // A thread waiting for a response wakes with none
            m_RespuestaDisponible.Set();
        }


        public void Enviar(TramaOutputMDO tramaOutput)
        {
            if (m_EstadoActual == TEstado.Conectado && tramaOutput.Length > 0)
            {
                m_TCPSocket.Send(tramaOutput.Buffer, tramaOutput.Length, SocketFlags.None);
            }
        }

        /// <summary>
        /// Always returns false, whatever the send does.
        /// </summary>
        public bool EnviarTrama(TramaOutputMDO tramaOutput)
        {
            if (m_EstadoActual == TEstado.Conectado && tramaOutput.Length > 0)
            {
                m_TCPSocket.Send(tramaOutput.Buffer, tramaOutput.Length, SocketFlags.None);
            }

            return false;
        }

        public bool EnviarTramaYEsperar(TramaOutputMDO tramaOutput, out TramaInputMDO tramaInput)
        {
            bool bResult = false;

            if (m_EstadoActual == TEstado.Conectado && tramaOutput.Length > 0)
            {
                m_TramaRespuesta = null;
                m_RespuestaDisponible.Reset();
                m_TCPSocket.Send(tramaOutput.Buffer, tramaOutput.Length, SocketFlags.None);

                // Waits up to TiempoRespuesta; a disconnection ends the wait with no response.
                m_RespuestaDisponible.WaitOne(TiempoRespuesta);
                bResult = (m_TramaRespuesta != null);
            }

            if (bResult)
            {
                // The response frame read, which later frames do not overwrite.
                tramaInput = m_TramaRespuesta;
            }
            else
            {
                tramaInput = null;
            }


            return bResult;
        }


        public void Enviar(Envio envioARealizar)
        {
            if (m_EstadoActual == TEstado.Conectado)
            {
                // Only one send is queued at a time; calling again before the worker picks it up
                // replaces the earlier one.
                m_EnvioARealizar = envioARealizar;

                // Liberar la espera
                m_WaitForEvent.Set();
            }

        }

        #region Propiedades

        public bool Conectado
        {
            get { return m_EstadoActual == TEstado.Conectado; }
        }

        #endregion Propiedades

    }
}
