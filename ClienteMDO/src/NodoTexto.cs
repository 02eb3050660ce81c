namespace ClienteMDO
{
    /// <summary>
    /// Texto de un fichero de sincronización, enlazado con su nodo de contenido.
    /// </summary>
    public class NodoTexto : NodoDaisy
    {
        Enlace m_Src;
        NodoContenido m_Contenido;

        public NodoTexto()
        {
            Tipo = TipoNodoDaisy.Texto;
        }

        public Enlace Src
        {
            get { return m_Src; }
            set { m_Src = value; }
        }

        public NodoContenido Contenido
        {
            get { return m_Contenido; }
            set { m_Contenido = value; }
        }
    }
}
