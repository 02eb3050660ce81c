using System.Text;
using System.Net.Sockets;

namespace Comunicaciones
{
    /**
     *  Clase base para crear paquetes de información que se enviarán
     *  por red usando la clase SocketMDO.
     * 
     *  Esta clase define la cabecera de todos los paquetes que se
     *  mandarán por la red utilizando las clases SocketMDO 
     * 
     * 
     * 
     * */
    public class TramaMDO
    {
        /// <summary>
        /// Frame ids travel as one byte at offset 0; the parser accepts only values strictly
        /// between PrimerComando and UltimoComando, so these two are guards and never sent.
        /// </summary>
        public enum TIdTrama
        {
            PrimerComando,
            SeAceptaLibro,
            EspacioDisponible,
            TituloDelLibro,
            CrearCarpeta,
            SalirDeCarpeta,
            CrearFichero,
            SalirDeFichero,
            TrozoFichero,
            PorCientoCompletado,
            EnvioCompletado,
            EnvioCancelado,
            Respuesta,
            UltimoComando,
        };

        /// <summary>
        /// Respuestas genéricas a preguntas formuladas por el servidor
        /// </summary>
        public enum TRespuesra
        {
            RESP_OK = 0,
            RESP_EXISTELIBRO,
            RESP_NOHAYESPACIO
        };

        /// <summary>
        /// Largest payload a frame may carry; the 16-bit size field could hold up to 65535, so the
        /// parser rejects anything larger than this.
        /// </summary>
        protected const int TamBuffer = 25000;
        /// <summary>
        /// Header is id byte, size high byte, size low byte; the payload starts at offset 3.
        /// </summary>
        protected const int TamCabecera = 3;
        protected const int PorPrimerByteArgs = 3;  // 1 byte por cada parámetro

        protected int m_TamDatos;
        protected byte[] m_Buffer = new byte[TamBuffer+TamCabecera];

    
        private string StringData
        {
            get
            {
                // Decodes the payload as ASCII, so non-ASCII characters sent by the other side
                // come back as '?'.
                return System.Text.Encoding.ASCII.GetString(m_Buffer, TamCabecera, m_TamDatos);
            }
        }
        
        public int intData
        {
            get
            {
                // Reads the first four payload bytes big-endian; e.g. bytes 00 00 01 2C give 300.
                // Only meaningful for frames whose payload is at least four bytes.
                return m_Buffer[3] << 24 | m_Buffer[4] << 16 | m_Buffer[5] << 8 | m_Buffer[6];
            }
        }

        public TRespuesra CodigoRespuesta
        {
            get
            {
                // Same big-endian read as intData, cast to the response enum without checking that
                // the value is one of its members.
                return (TRespuesra)(m_Buffer[3] << 24 | m_Buffer[4] << 16 | m_Buffer[5] << 8 | m_Buffer[6]);
            }
        }

        public int byteData
        {
            get
            {
                return m_Buffer[3];
            }
        }

    }


}
