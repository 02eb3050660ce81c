namespace ClienteMDO
{
    /// <summary>
    /// Base de todos los nodos de un libro DAISY. Cada nodo conoce el que se agregó
    /// antes que él a su tabla (Anterior).
    /// </summary>
    public class NodoDaisy
    {
        string m_Id;
        TipoNodoDaisy m_Tipo;
        int m_Posicion;
        NodoDaisy m_Anterior;

        public string Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        public TipoNodoDaisy Tipo
        {
            get { return m_Tipo; }
            set { m_Tipo = value; }
        }

        public int Posicion
        {
            get { return m_Posicion; }
            set { m_Posicion = value; }
        }

        public NodoDaisy Anterior
        {
            get { return m_Anterior; }
            set { m_Anterior = value; }
        }
    }
}
