/*
 * Parses a Daisy 3 NCX navigation file through the reader hooks of FicheroNavegacion. Start tags
 * take the book id from a dtb:uid meta, open title or author text capture, or create section nodes
 * (navPoint with class h1–h6) and page nodes (pageTarget) in m_ListaNodosNavegacion and make them
 * current. Text then goes to the current node, else to the title or author, and end tags close
 * whichever was open.
 */
using System;


namespace ClienteMDO
{
    class FicheroNCX : FicheroNavegacion
    {
        /// <summary>
        /// Node that takes text and content src; null outside a navPoint or pageTarget, so text
        /// there can only go to the title or author.
        /// </summary>
        NodoNavegacion m_NodoActual;
       
        bool m_bGuardandoTitulo;
        bool m_bGuardandoAutor;

        protected override void Inicializar()
        {
            base.Inicializar();

            m_Formato = "Daisy3";
            m_NodoActual = null;            
        }
        protected override void ProcesarInicioNodo()
        {
            // Unlike the other names, 'meta' is compared case-sensitively.
            if (m_Reader.Name == "meta")
            {
                ProcesarNodoMeta();
                return;
            }

            if (string.Compare(m_Reader.Name, "navpoint", true) == 0)
            {
                string s;
                s = m_Reader.GetAttribute("class");
                // Only classes h1 to h6, in any case, make a section of level 1 to 6; a navPoint
                // with any other class or none creates no node and matches none of the checks
                // below.
                if (s != null)
                {
                    s = s.ToLower();
                    if (s == "h1")
                    {
                        ProcesarNodoSeccion(1);
                        return;
                    }
                    if (s == "h2")
                    {
                        ProcesarNodoSeccion(2);
                        return;
                    }
                    if (s == "h3")
                    {
                        ProcesarNodoSeccion(3);
                        return;
                    }
                    if (s == "h4")
                    {
                        ProcesarNodoSeccion(4);
                        return;
                    }                    
                    if (s == "h5")
                    {
                        ProcesarNodoSeccion(5);
                        return;
                    }                    
                    if (s == "h6")
                    {
                        ProcesarNodoSeccion(6);
                        return;
                    }
                }
            }


            if (string.Compare(m_Reader.Name, "docTitle", true) == 0)
            {

                m_bGuardandoTitulo = true;
                return;
            }

            if (string.Compare(m_Reader.Name, "docAuthor", true) == 0)
            {
                m_bGuardandoAutor = true;
                return;
            }

            if (string.Compare(m_Reader.Name, "content", true) == 0)
            {
                ProcesarNodoContent();
                return;
            }

            if (string.Compare(m_Reader.Name, "pageTarget", true) == 0)
            {
                ProcesarNodoPage();
                return;
            }
        }

        void ProcesarNodoMeta()
        {
            string s = m_Reader.GetAttribute("name");
            
            // string.Compare treats a null name as smaller rather than as an error, so a meta
            // without a name is skipped.
            if(string.Compare(s, "dtb:uid", true) == 0)
            {
                m_IdLibro = m_Reader.GetAttribute("content");
            }

        }

        protected override bool ProcesarFinNodo()
        {
            // Both end tags clear the current node, so once a nested navPoint closes, further text
            // of its outer navPoint is no longer stored. Every end tag returns true.
            if (string.Compare(m_Reader.Name, "navpoint", true) == 0 || string.Compare(m_Reader.Name, "pageTarget", true) == 0)
            {
                m_NodoActual = null;
                return true;
            }

            if (string.Compare(m_Reader.Name, "docTitle", true) == 0)
            {
                m_bGuardandoTitulo = false;
                return true;
            }

            if (string.Compare(m_Reader.Name, "docAuthor", true) == 0)
            {
                m_bGuardandoAutor = false;
                return true;
            }

            return true;

        }

        protected override void ProcesarTexto()
        {
            if (m_NodoActual != null)
            {
                // Node text is trimmed and joined with no separator, while title and author text
                // is kept as read; the current node takes priority.
                m_NodoActual.Texto += m_Reader.Value.Trim();
                return;
            }

            if (m_bGuardandoTitulo)
            {
                m_Titulo += m_Reader.Value;
                return;
            }

            if (m_bGuardandoAutor)
            {
                m_Autor += m_Reader.Value;
            }

        }

        void ProcesarNodoContent()
        {
            // src is resolved against the NCX folder; a content element with no current node is
            // dropped.
            if (m_NodoActual != null)
            {
                m_NodoActual.Src = new Enlace(m_Carpeta, m_Reader.GetAttribute("src"));
            }
        }

        void ProcesarNodoPage()
        {
            NodoPagina NP = new NodoPagina();

            NP.Id = m_Reader.GetAttribute("id");
            NP.Clase = m_Reader.GetAttribute("type");

            // playOrder is 1-based, so playOrder 5 gives position 4. int.Parse throws if the
            // attribute is missing or not a number. Pages are inserted before the first node with
            // a later position, while sections are appended in document order.
            NP.Posicion = int.Parse(m_Reader.GetAttribute("playOrder")) - 1;
            // Linear insertion point: with positions 0, 3 and 7 listed, a page at 5 goes to index
            // 2, and a page equal to an existing position goes before it.
            int i = 0;
            while (i < m_ListaNodosNavegacion.Count && m_ListaNodosNavegacion[i].Posicion < NP.Posicion) i++;
            m_ListaNodosNavegacion.Insert(i, NP);

            m_NodoActual = NP;
        }
        void ProcesarNodoSeccion(int Nivel)
        {
            NodoSeccion NS = new NodoSeccion();

            NS.Id = m_Reader.GetAttribute("id");
            // The level comes from the h1–h6 test and the raw class string is kept too; as with
            // pages, a missing playOrder makes int.Parse throw.
            NS.Nivel = Nivel;
            NS.Clase = m_Reader.GetAttribute("class");
            NS.Posicion = int.Parse(m_Reader.GetAttribute("playOrder")) - 1;

            m_ListaNodosNavegacion.Add(NS);

            m_NodoActual = NS;
        }

        protected override void FicheroProcesado()
        {
        }
    }
}
