/*
 * Builds outgoing frames in the inherited m_Buffer: each preparing method writes the frame id at
 * byte 0, the payload size as a big-endian 16-bit value at bytes 1 and 2, and the payload from
 * byte 3, the layout TramaInputMDO parses. Callers prepare a frame and then send the first Length
 * bytes of Buffer. A failure while preparing sets m_TamDatos to -TamCabecera so Length is 0, and
 * SocketMDO sends nothing for a frame of length 0. Each preparation overwrites the frame held
 * before it.
 */
using System;
using System.Text;
using System.IO;

namespace Comunicaciones
{
    /**
     *  Clase derivada de TramaMDO que se usa para preparar los mensajes
     *  que se enviarán a través de la conexión
     * 
     *  Esta clase tiene métodos para formatear los datos enviados a 
     *  través de un protocolo común de comunicaciones
     * 
     * */
    public class TramaOutputMDO : TramaMDO
    {
        public void PrepararPreguntaAceptaLibro(string Carpeta)
        {
            try
            {
                // ASCII encoding gives one byte per character, so the size equals the string
                // length; a null string, or one too long to fit after the header, throws and ends
                // in the catch.
                m_TamDatos = System.Text.Encoding.ASCII.GetBytes( Carpeta, 0, Carpeta.Length, m_Buffer, TamCabecera );
                m_Buffer[0] = (byte)  TIdTrama.SeAceptaLibro;
                m_Buffer[1] = (byte) ((m_TamDatos >> 8) & 0xff);
                m_Buffer[2] = (byte) ((m_TamDatos >> 0) & 0xff);
            }
            catch (Exception)
            {
                // -TamCabecera makes Length come out as 0, which the send methods treat as nothing
                // to send.
                m_TamDatos = -TamCabecera;
            }
        }

        public void PrepararEnvioCompletado()
        {
            try
            {
                // A frame with no payload is just the three header bytes.
                m_TamDatos = 0;
                m_Buffer[0] = (byte)TIdTrama.EnvioCompletado;
                m_Buffer[1] = 0;
                m_Buffer[2] = 0;
            }
            catch (Exception)
            {
                m_TamDatos = -TamCabecera;
            }
        }

        public void PrepararPreguntaEspacioDisponible(int TamCarpeta)
        {
            try
            {
                // Four payload bytes, most significant first, the order intData reads back from
                // bytes 3 to 6; 70000 is sent as 00 01 11 70.
                m_TamDatos = 4;
                m_Buffer[0] = (byte)TIdTrama.EspacioDisponible;
                m_Buffer[1] = 0;
                m_Buffer[2] = 4;
                m_Buffer[3] = (byte)((TamCarpeta >> 24) & 0xff);
                m_Buffer[4] = (byte)((TamCarpeta >> 16) & 0xff);
                m_Buffer[5] = (byte)((TamCarpeta >> 8) & 0xff);
                m_Buffer[6] = (byte)((TamCarpeta >> 0) & 0xff);
            }
            catch (Exception)
            {
                m_TamDatos = -TamCabecera;
            }
        }

        public void PrepararTituloDelLibro(string Titulo)
        {
            try
            {
                // A 300-character title gives size bytes 0x01 and 0x2C.
                m_TamDatos = System.Text.Encoding.ASCII.GetBytes(Titulo, 0, Titulo.Length, m_Buffer, TamCabecera);
                m_Buffer[0] = (byte)TIdTrama.TituloDelLibro;
                m_Buffer[1] = (byte)((m_TamDatos >> 8) & 0xff);
                m_Buffer[2] = (byte)((m_TamDatos >> 0) & 0xff);
            }
            catch (Exception)
            {
                m_TamDatos = -TamCabecera;
            }
        }
        public void PrepararCrearCarpeta(string Carpeta)
        {
            try
            {
                m_TamDatos = System.Text.Encoding.ASCII.GetBytes( Carpeta, 0, Carpeta.Length, m_Buffer, TamCabecera );
                m_Buffer[0] = (byte)TIdTrama.CrearCarpeta;
                m_Buffer[1] = (byte)((m_TamDatos >> 8) & 0xff);
                m_Buffer[2] = (byte)((m_TamDatos >> 0) & 0xff);
            }
            catch (Exception)
            {
                m_TamDatos = -TamCabecera;
            }
        }

        public void PrepaparSalirDeCarpeta()
        {
            try
            {
                m_TamDatos = 0;
                m_Buffer[0] = (byte)TIdTrama.SalirDeCarpeta;
                m_Buffer[1] = 0;
                m_Buffer[2] = 0;
            }
            catch (Exception)
            {
                m_TamDatos = -TamCabecera;
            }
        }


        public void PrepararCrearFichero(string NombreFichero)
        {
            try
            {
                m_TamDatos = System.Text.Encoding.ASCII.GetBytes(NombreFichero, 0, NombreFichero.Length, m_Buffer, TamCabecera);
                m_Buffer[0] = (byte)TIdTrama.CrearFichero;
                m_Buffer[1] = (byte)((m_TamDatos >> 8) & 0xff);
                m_Buffer[2] = (byte)((m_TamDatos >> 0) & 0xff);
            }
            catch (Exception)
            {
                m_TamDatos = -TamCabecera;
            }
        }
        
        
        public void PrepaparSalirDeFichero()
        {
            try
            {
                m_TamDatos = 0;
                m_Buffer[0] = (byte)TIdTrama.SalirDeFichero;
                m_Buffer[1] = 0;
                m_Buffer[2] = 0;
            }
            catch (Exception)
            {
                m_TamDatos = -TamCabecera;
            }
        }
        
        public bool PrepaparTrozoDefichero(BinaryReader bReader)
        {
            bool bRes;

            try
            {
                // Reads at most TamBuffer bytes, the largest payload the parser accepts; 0 means
                // end of file. A read error is passed on to the sender: it is not the end of file.
                m_TamDatos = bReader.Read(m_Buffer, TamCabecera, TamBuffer);
                if (m_TamDatos > 0)
                {
                    // The header is written only when data was read; at end of file the buffer
                    // keeps its old header and false tells the caller to stop.
                    m_Buffer[0] = (byte)TIdTrama.TrozoFichero;
                    m_Buffer[1] = (byte)((m_TamDatos >> 8) & 0xff);
                    m_Buffer[2] = (byte)((m_TamDatos >> 0) & 0xff);
                    bRes = true;
                }
                else
                {
                    bRes = false;
                }
            }
            catch (Exception)
            {
                // Length is 0 before the exception goes on, so this object sends nothing if it is
                // passed to Enviar afterwards.
                m_TamDatos = -TamCabecera;
                throw;
            }

            return bRes;
        }
        
        public void PrepararRespuesta(TCodigoRespuesta codigo)
        {
            try
            {
                // Two payload bytes, high byte first: Ok, 1234, goes out as 0x04 0xD2.
                m_TamDatos = 2;
                m_Buffer[0] = (byte)TIdTrama.Respuesta;
                m_Buffer[1] = 0;
                m_Buffer[2] = 2;
                m_Buffer[3] = (byte)(((int)codigo >> 8) & 0xff);
                m_Buffer[4] = (byte)(((int)codigo >> 0) & 0xff);
            }
            catch (Exception)
            {
                m_TamDatos = -TamCabecera;
            }
        }

        public void PrepararPorcientoCompletado(int PorCiento)
        {
            try
            {
                m_TamDatos = 1;
                m_Buffer[0] = (byte)TIdTrama.PorCientoCompletado;
                m_Buffer[1] = 0;
                m_Buffer[2] = 1;
                // Only the low byte is kept, so 75 is sent as 75 and 300 would arrive as 44.
                m_Buffer[3] = (byte)(PorCiento & 0xff);
            }
            catch (Exception)
            {
                m_TamDatos = -TamCabecera;
            }
        }

        public void PrepaparCancelar()
        {
            try
            {
                m_TamDatos = 0;
                m_Buffer[0] = (byte)TIdTrama.EnvioCancelado;
                m_Buffer[1] = 0;
                m_Buffer[2] = 0;
            }
            catch (Exception)
            {
                m_TamDatos = -TamCabecera;
            }
        }


        public byte[] Buffer
        {
            // The array itself is returned; bytes past Length are left from earlier frames.
            get { return m_Buffer; }
        }

        
        // La longitud del envío debe incluir el tamaño de la cabecera
        public int Length
        {
            // A 4-byte payload gives 7; after a failed preparation this is 0.
            get { return TamCabecera + m_TamDatos; }
        }


        public int DataLength
        {
            // Payload bytes only, without the header; -3 after a failed preparation.
            get { return m_TamDatos; }
        }
    }
}
