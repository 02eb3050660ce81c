/*
 * Rebuilds frames from a TCP byte stream one byte at a time: a command byte, a two-byte big-endian
 * payload size, then that many payload bytes, stored in m_Buffer in the sender's layout. The
 * caller feeds each byte to ProcesarByte and checks TramaCompleta after it; HayError reports a bad
 * command byte or an oversize length.
 */
namespace Comunicaciones
{
    /**
     *  Clase derivada de TramaMDO que se usa para recibir y analizar 
     *  los datos recibidos a través de la red
     * 
     *  Esta clase tiene métodos para analizar los datos en bruto recibidos
     *  por la red para extraer las tramas y permitir extraer los parámetros
     *  de cada una de ellas
     * 
     * */
    public class TramaInputMDO : TramaMDO
    {
        /* Estados por los que pasa el analizador de bytes */
        private enum TEstadosParser
        {
            EsperandoComando,
            EsperandoSizeHi,
            EsperandoSizeLo,
            EsperandoData,
            TramaCompleta,
            Error
        }

        private TEstadosParser m_EstadoActual = TEstadosParser.EsperandoComando;
        /// <summary>
        /// m_NumBytesLeidos counts payload bytes received for the current frame, and
        /// m_PosSiguienteByte is where the next one is stored, starting right after the header.
        /// </summary>
        private int m_NumBytesLeidos;
        private int m_PosSiguienteByte;
        
        private void ProcesarEstado_EsperandoComando(byte byteLeido)
        {
            // Only ids strictly between the two markers are accepted, so a byte equal to
            // PrimerComando, to UltimoComando or above it puts the parser into Error.
            if (byteLeido > (byte)TIdTrama.PrimerComando && byteLeido < (byte)TIdTrama.UltimoComando)
            {
                m_Buffer[0] = byteLeido;
                m_EstadoActual = TEstadosParser.EsperandoSizeHi;
            }
            else
            {
                m_EstadoActual = TEstadosParser.Error;
            }
        }
        private void ProcesarEstado_EsperandoSizeHi(byte byteLeido)
        {
            m_Buffer[1] = byteLeido;
            // The shift replaces any size left from an earlier frame, and the low byte is ORed in
            // next, so 0x01 then 0x2C gives 300.
            m_TamDatos = byteLeido << 8;
            m_EstadoActual = TEstadosParser.EsperandoSizeLo;
        }

        private void ProcesarEstado_EsperandoSizeLo(byte byteLeido)
        {
            m_Buffer[2] = byteLeido;
            m_TamDatos |= byteLeido;
            // A size above TamBuffer, such as 0xFFFF = 65535, would not fit in m_Buffer, so it is
            // rejected.
            if (m_TamDatos > TamBuffer)
            {
                m_EstadoActual = TEstadosParser.Error;
                return;
            }
            m_PosSiguienteByte = TamCabecera;
            m_NumBytesLeidos = 0;
            // A zero-size frame is complete right after its size bytes.
            if (m_TamDatos == m_NumBytesLeidos)
            {
                m_EstadoActual = TEstadosParser.TramaCompleta;
            }
            else
            {
                m_EstadoActual = TEstadosParser.EsperandoData;
            }
        }

        private void ProcesarEstado_EsperandoData(byte byteLeido)
        {
            m_Buffer[m_PosSiguienteByte] = byteLeido;
            m_PosSiguienteByte++;
            m_NumBytesLeidos++;
            if (m_TamDatos == m_NumBytesLeidos)
            {
                m_EstadoActual = TEstadosParser.TramaCompleta;
            }
        }


        public void ProcesarByte(byte byteLeido)
        {
            // Error has no branch here, so once in Error every further byte is ignored.
            switch (m_EstadoActual)
            {
                // After a completed frame the next byte is read as a new command, overwriting the
                // previous frame's header and data.
                case TEstadosParser.TramaCompleta:
                case TEstadosParser.EsperandoComando:
                    {
                        this.ProcesarEstado_EsperandoComando(byteLeido);
                        break;
                    }
                case TEstadosParser.EsperandoSizeHi:
                    {
                        this.ProcesarEstado_EsperandoSizeHi(byteLeido);
                        break;
                    }
                case TEstadosParser.EsperandoSizeLo:
                    {
                        this.ProcesarEstado_EsperandoSizeLo(byteLeido);
                        break;
                    }
                case TEstadosParser.EsperandoData:
                    {
                        this.ProcesarEstado_EsperandoData(byteLeido);
                        break;
                    }
            }

        }

        public bool TramaCompleta
        {
            get { return (m_EstadoActual == TEstadosParser.TramaCompleta); }
        }

        public bool HayError
        {
            get { return (m_EstadoActual == TEstadosParser.Error); }
        }


        public TIdTrama Id
        {
            get
            {
                return (TIdTrama)m_Buffer[0];
            }
        }
    }
}
