using System.Windows.Forms;

namespace Comunicaciones
{
    /**
     *  Clase base para el envío de información en bruto/fichero que
     *  puede verse en progreso por Form (A través
     *   de la posibilidad de cancelar el envío) por ejemplo.
     *   
     *   Sólo ciertas ámbitos necesitan un envío no atómico.
     * 
     * */
    public abstract class Envio
    {
        protected bool m_EnvioCancelado = false;
        protected Form m_Owner;

        /// <summary>
        /// Write-only; derived classes read m_EnvioCancelado while sending.
        /// </summary>
        public bool EnvioCancelado
        {
            set { m_EnvioCancelado = value; }
        }


        public Form Owner
        {
            set { m_Owner=value; }
        }

        protected Envio () { }
        public abstract string Titulo { get; }
        public abstract int Length { get; }
        public abstract int Completado { get; }

        public abstract int PrepararEnvio(SocketMDO comunicaciones);
        public abstract int ProcesarEnvio(SocketMDO comunicaciones);
    }
}
