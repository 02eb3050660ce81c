/*
 * Uploads a book folder to a player over a SocketMDO as a series of frames. The constructor or
 * Source setter records the folder and its total file size. PrepararEnvio then asks the player
 * whether it takes the book and has room. ProcesarEnvio sends the title, opens a top folder named
 * after the hex-escaped book id, walks the tree sending create, chunk and leave frames, and ends
 * with a completion or cancel frame. Bytes sent against the folder size drive the percent frames
 * that Completado reports.
 */
using System;
using System.Text;
using System.IO;
using Comunicaciones;
using System.Windows.Forms;

namespace ClienteMDO
{
    class EnvioLibroDaisy : Envio
    {
        /// <summary>
        /// Total bytes of all files under the folder; it is both the divisor for progress and the
        /// value of Length.
        /// </summary>
        float m_TamCarpeta;
        float m_TamEnviado;
        /// <summary>
        /// Percent computed after the latest chunk; it is compared with m_PorcientoNotificado so a
        /// progress frame goes out only on a change.
        /// </summary>
        int m_PorcientoActual;
        int m_PorcientoNotificado;

        FicheroNavegacion m_Src;
        DirectoryInfo m_Carpeta;

        SocketMDO m_SocketOutput;
        TramaInputMDO m_TramaInput;
        /// <summary>
        /// One frame object serves every outgoing message, so each message is prepared on it and
        /// sent before the next one is prepared.
        /// </summary>
        TramaOutputMDO m_TramaOutput = new TramaOutputMDO();


        public EnvioLibroDaisy(FicheroNavegacion src)
        {
            m_Src = src;
            if (m_Src != null)
            {
                m_Carpeta = new DirectoryInfo(m_Src.Carpeta);
                if (m_Carpeta != null)
                {
                    m_TamCarpeta = CalcularTamanio(m_Carpeta);
                }
            }
        }

        /// <summary>
        /// Sums file lengths recursively, subfolders first; e.g. files of 100 and 200 bytes plus a
        /// subfolder holding 50 give 350. Each length and the sum are int.
        /// </summary>
        private int CalcularTamanio(DirectoryInfo unDirectorio)
        {
            DirectoryInfo[] Directorios;
            FileInfo[] Ficheros;
            int Tamanio = 0;

            Directorios = unDirectorio.GetDirectories();
            Ficheros = unDirectorio.GetFiles();

            if (Directorios != null)
            {
                foreach (DirectoryInfo d in Directorios)
                {
                    Tamanio += CalcularTamanio(d);
                }
            }

            if (Ficheros != null)
            {
                foreach (FileInfo f in Ficheros)
                {
                    Tamanio += (int)f.Length;
                }
            }

            return Tamanio;
        }

        /// <summary>
        /// Subfolders go before files. Cancellation is checked before each subfolder and after each
        /// file and gives -1; the helpers' results are not read, so a cancel inside a subfolder is
        /// caught at this level's next check.
        /// </summary>
        private int EnviarContenidoDeCarpeta(DirectoryInfo unDirectorio)
        {
            DirectoryInfo[] Directorios;
            FileInfo[] Ficheros;

            Directorios = unDirectorio.GetDirectories();
            Ficheros = unDirectorio.GetFiles();

            if(Directorios != null)
            {
                foreach(DirectoryInfo d in Directorios)
                {
                    if(m_EnvioCancelado)
                    {
                        return -1;
                    }

                    EnviarCarpeta(d);
                }
            }

            if(Ficheros != null)
            {
                foreach (FileInfo f in Ficheros)
                {
                    EnviarFichero(f);

                    if(m_EnvioCancelado)
                    {
                        return -1;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Brackets the folder's contents between a create-folder frame with its name and a
        /// leave-folder frame, so nesting arrives as matched pairs.
        /// </summary>
        private int EnviarCarpeta(DirectoryInfo unDirectorio)
        {
            m_TramaOutput.PrepararCrearCarpeta(unDirectorio.Name);
            m_SocketOutput.EnviarTrama(m_TramaOutput);

            EnviarContenidoDeCarpeta(unDirectorio);

            m_TramaOutput.PrepaparSalirDeCarpeta();
            m_SocketOutput.EnviarTrama(m_TramaOutput);

            return 0;
        }

        private int EnviarFichero(FileInfo unFichero)
        {
            m_TramaOutput.PrepararCrearFichero(unFichero.Name);
            m_SocketOutput.EnviarTrama(m_TramaOutput);

            BinaryReader b = new BinaryReader(File.Open(unFichero.FullName, FileMode.Open, FileAccess.Read));

            try
            {
                // Chunks are read and sent until PrepaparTrozoDefichero returns false or the send
                // is cancelled; the leave-file frame below still goes out after a cancel.
                while (m_TramaOutput.PrepaparTrozoDefichero(b) && !m_EnvioCancelado)
                {
                    m_SocketOutput.EnviarTrama(m_TramaOutput);
                
                    m_TamEnviado += m_TramaOutput.DataLength;

                    // e.g. 2500 of 10000 bytes gives (int)(0.25 * 100) = 25; only a change in
                    // whole percent sends a progress frame and notifies the socket.
                    m_PorcientoActual = (int)(m_TamEnviado / m_TamCarpeta * 100);
                    if(m_PorcientoActual != m_PorcientoNotificado)
                    {
                        m_TramaOutput.PrepararPorcientoCompletado(m_PorcientoActual);
                        m_SocketOutput.EnviarTrama(m_TramaOutput);
                        m_PorcientoNotificado = m_PorcientoActual;
                        m_SocketOutput.NotificarPorcentaje();
                    }
                }
            }
            finally
            {
                b.Close();
            }

            m_TramaOutput.PrepaparSalirDeFichero();
            m_SocketOutput.EnviarTrama(m_TramaOutput);

            return 0;
        }

        public FicheroNavegacion Source
        {
            // Write-only; repeats the constructor's steps so a reused instance reports the new
            // book's size.
            set 
            { 
                m_Src = value;
                if (m_Src != null)
                {
                    m_Carpeta = new DirectoryInfo(m_Src.Carpeta);
                    if (m_Carpeta != null)
                    {
                        m_TamCarpeta = CalcularTamanio(m_Carpeta);
                    }
                }
            }
        }

        public override string Titulo
        {
            // m_Src is read without a check, so a source must be set first.
            get { return m_Src.Titulo; }
        }

        public override int Length
        {
            get { return (int)m_TamCarpeta; }
        }

        /// <summary>
        /// Turns 0–15 into a lowercase hex digit: below 10 it adds 48 ('0' is 48), otherwise 87, so
        /// 10 becomes 97, which is 'a'.
        /// </summary>
        private char Codificar(byte src)
        {
          
            if (src < 10)
            {
                return (char)(src + 48);
            }
            return (char)(src + 87);
        }

        /// <summary>
        /// Lower-cases the name, keeps letters and digits, and writes any other char as two hex
        /// digits, high nibble first: 'Libro-1' becomes 'libro2d1', since '-' is 0x2D.
        /// </summary>
        private string  CodificarNombre(string Nombre)
        {
            StringBuilder s;
            string Minusculas = Nombre.ToLower();
            int Longitud = Minusculas.Length;

            s = new StringBuilder(Longitud * 2);

            for (int i = 0; i < Longitud; i++)
            {
                if(char.IsLetterOrDigit(Minusculas[i]))
                {
                    s.Append(Minusculas[i]);
                    continue;
                }

                byte b = (byte)Minusculas[i];
                s.Append(Codificar((byte)(b >>  4)));
                s.Append(Codificar((byte)(b & 0xF)));
            }            

            return s.ToString();
        }

        /// <summary>
        /// Asks the player whether the book exists and whether it fits. It returns 0 if the user
        /// declines replacement, there is no room or the player does not answer, and 1 to go on.
        /// </summary>
        public override int PrepararEnvio(SocketMDO comunicaciones)
        {
            m_SocketOutput = comunicaciones;

            // The book id is escaped the same way as the top folder name that ProcesarEnvio sends.
            m_TramaOutput.PrepararPreguntaAceptaLibro(CodificarNombre(m_Src.IDLibroMDO));
            bool b = m_SocketOutput.EnviarTramaYEsperar(m_TramaOutput, out m_TramaInput);
            if(b)
            {

                // Only RESP_EXISTELIBRO prompts the user; any other reply goes straight to the
                // space query.
                if(m_TramaInput.CodigoRespuesta == TramaMDO.TRespuesra.RESP_EXISTELIBRO)
                {
                    if(MessageBox.Show("El libro ya existe\n¿Desea reemlazarlo", "Atención", MessageBoxButtons.YesNo) == DialogResult.No)
                    {
                        return 0;
                    }
                }

                m_TramaOutput.PrepararPreguntaEspacioDisponible((int)m_TamCarpeta);
                b = m_SocketOutput.EnviarTramaYEsperar(m_TramaOutput, out m_TramaInput);
                if (b && m_TramaInput.CodigoRespuesta == TramaMDO.TRespuesra.RESP_NOHAYESPACIO)
                {
                    MessageBox.Show("No hay espacio suficiente para copiar el libro.", "Atención", MessageBoxButtons.OK);
                    return 0;
                }
            }

            return b ? 1 : 0;
        }
 
        public override int ProcesarEnvio(SocketMDO comunicaciones)
        {
            m_TamEnviado = 0;
            // Starting at 1 means a first chunk at 0% still sends a progress frame, while one at
            // exactly 1% does not; Completado reads 1 until then.
            m_PorcientoNotificado = 1;

            m_SocketOutput = comunicaciones;

            // Envio del titulo del libro
            m_TramaOutput.PrepararTituloDelLibro(m_Src.Titulo);
            m_SocketOutput.EnviarTrama(m_TramaOutput);

            // Enviar el nombre del libro
            m_TramaOutput.PrepararCrearCarpeta(CodificarNombre(m_Src.IDLibroMDO));            
            m_SocketOutput.EnviarTrama(m_TramaOutput);

            // Its return value is ignored; cancellation is read from m_EnvioCancelado right after.
            EnviarContenidoDeCarpeta(m_Carpeta);           

            if (m_EnvioCancelado)
            {
                // A cancel frame replaces the closing leave-folder and completion frames.
                m_TramaOutput.PrepaparCancelar();
                m_SocketOutput.EnviarTrama(m_TramaOutput);
                return -1;
            }

            m_TramaOutput.PrepaparSalirDeCarpeta();
            m_SocketOutput.EnviarTrama(m_TramaOutput);

            m_TramaOutput.PrepararEnvioCompletado();
            m_SocketOutput.EnviarTrama(m_TramaOutput);

            return 0;
        }

        public override int Completado
        {
            // Last percent sent to the player, not the one computed for the latest chunk.
            get { return m_PorcientoNotificado; }
        }
    }
}
