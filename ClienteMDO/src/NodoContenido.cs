/*
 * Links one SMIL par to its text node, its first audio clip and its navigation node.
 */
namespace ClienteMDO
{
    public class NodoContenido : NodoDaisy
    {
        NodoNavegacion m_NodoNavegacion;
        NodoTexto m_NodoTexto;
        NodoAudio m_PrimerAudio;

        public NodoNavegacion Navegacion
        {
            get 
            {
                // An unset navigation node is taken from the previous node and cached, so a run of
                // unset nodes resolves back to the nearest one that has it.
                if (m_NodoNavegacion == null && Anterior != null)
                {
                    m_NodoNavegacion = ((NodoContenido)Anterior).Navegacion;
                }
                return m_NodoNavegacion;
            }
            set { m_NodoNavegacion = value; }
        }

        public NodoTexto Texto
        {
            get { return m_NodoTexto; }
            set { m_NodoTexto = value; }
        }

        public NodoAudio PrimerAudio
        {
            get { return m_PrimerAudio; }
            set { m_PrimerAudio = value; }
        }


    }
}
