/*
 * Parses a SMIL file into three caller-owned tables: content nodes, one per par, and text and
 * audio nodes that each link back to their content. Callers go through the public ProcesarFichero,
 * which stores the tables before the base reader runs the hooks. The current content node is
 * replaced at each par and not cleared by end tags, so text and audio attach to the latest par,
 * and any that come before the first par get a content node made for them.
 */
namespace ClienteMDO
{
    class FicheroSMIL : FicheroXML
    {
        TablaNodosDaisy m_TablaContenidos;
        TablaNodosDaisy m_TablaTexto;
        TablaNodosDaisy m_TablaAudio;

        NodoContenido m_ContenidoActual;

        protected override void Inicializar()
        {
            m_ContenidoActual = null;                                                
        }
        /// <summary>
        /// Names are matched case-insensitively; any other element is ignored.
        /// </summary>
        protected override void ProcesarInicioNodo()
        {
            if (string.Compare(m_Reader.Name, "par", true) == 0)
            {
                ProcesarInicioParrafo();
                return;
            }
            if (string.Compare(m_Reader.Name, "audio", true) == 0)
            {
                ProcesarAudio();
                return;
            }
            if (string.Compare(m_Reader.Name, "text", true) == 0)
            {
                ProcesarTexto();
                return;
            }
        }

        protected override bool ProcesarFinNodo()
        {
            return true;
        }
        protected override void FicheroProcesado()
        {
         }

        protected override void ProcesarTexto()
        {
            if (m_ContenidoActual == null)
            {
                m_ContenidoActual = new NodoContenido();
                if (m_ContenidoActual != null)
                {
                    m_TablaContenidos.Agregar(m_ContenidoActual);
                }
            }

            if (m_ContenidoActual != null)
            {
                NodoTexto NT = new NodoTexto();
                if (NT != null)
                {
                    string s = m_Reader.GetAttribute("id");
                    if (s != null)
                    {
                         // Ids take the form folder\file#id, the same for par, text and audio, so
                         // an id also names the SMIL file it came from.
                         NT.Id = m_Carpeta + "\\" + m_Fichero + "#" + m_Reader.GetAttribute("id");
                    }
                    NT.Src = new Enlace(m_Carpeta, m_Reader.GetAttribute("src"));
                    NT.Contenido = m_ContenidoActual;
                    // A second text element in one par replaces the content's Texto link, though
                    // both stay in the text table.
                    m_ContenidoActual.Texto = NT;
                    m_TablaTexto.Agregar(NT);
                }
            }
        }

        /// <summary>
        /// Every par starts a fresh content node, even if the previous one received no text or
        /// audio.
        /// </summary>
        void ProcesarInicioParrafo()
        {
            {
                // Separo la memoria del nodo par
                m_ContenidoActual = new NodoContenido();
                if (m_ContenidoActual != null)
                {
                    // Asigno los diversos parametros
                    string s = m_Reader.GetAttribute("id");
                    if (s != null)
                    {
                        m_ContenidoActual.Id = m_Carpeta + "\\" + m_Fichero + "#" + m_Reader.GetAttribute("id");
                    }

                    m_TablaContenidos.Agregar(m_ContenidoActual);
                }
            }
        }

        void ProcesarAudio()
        {
            if (m_ContenidoActual == null)
            {
                m_ContenidoActual = new NodoContenido();
                if (m_ContenidoActual != null)
                {
                    m_TablaContenidos.Agregar(m_ContenidoActual);
                }
            }


            if (m_ContenidoActual != null)
            {
                NodoAudio NAUD = new NodoAudio();

                if (NAUD != null)
                {
                    string s;
                    s = m_Reader.GetAttribute("id");
                    if (s != null)
                    {
                        NAUD.Id = m_Carpeta + "\\" + m_Fichero + "#" + s;
                    }

                    // Both spellings, clipBegin and clip-begin (and clipEnd and clip-end), are
                    // accepted; the strings are converted later, when NodoAudio's ClipStart or
                    // ClipEnd is read.
                    s = m_Reader.GetAttribute("clipBegin");
                    if (s == null)
                    {
                        s = m_Reader.GetAttribute("clip-begin");
                    }

                    NAUD.StringClipStart = s;

                    s = m_Reader.GetAttribute("clipEnd");
                    if (s == null)
                    {
                        s = m_Reader.GetAttribute("clip-end");
                    }

                    NAUD.StringClipEnd = s;

                    // Audio src is joined as a plain folder\src string, whereas text src is
                    // wrapped in an Enlace.
                    NAUD.Src = m_Carpeta + "\\" + m_Reader.GetAttribute("src");
                    NAUD.Contenido = m_ContenidoActual;

                    // Only the first audio of a par is linked from its content node; later clips
                    // are reached through the audio table.
                    if (m_ContenidoActual.PrimerAudio == null )
                    {
                        m_ContenidoActual.PrimerAudio = NAUD;
                    }

                    m_TablaAudio.Agregar(NAUD);

                }
            }
        }

        public TRes ProcesarFichero(Enlace src, TablaNodosDaisy tablaContenido, TablaNodosDaisy tablaTexto, TablaNodosDaisy tablaAudio)
        {
            m_TablaContenidos = tablaContenido;
            m_TablaTexto = tablaTexto;
            m_TablaAudio = tablaAudio;

            // The tables are stored first because the hooks fill them during this call; the base
            // result is returned unchanged.
            return ProcesarFichero(src.Carpeta, src.Fichero);
        }    
    }
}
