using System.Collections.Generic;

namespace ClienteMDO
{
    /// <summary>
    /// Base de los ficheros de navegación de un libro: su identificador, título, autor
    /// y la lista de nodos de navegación.
    /// </summary>
    abstract class FicheroNavegacion : FicheroXML
    {
        protected string m_Formato;
        protected string m_IdLibro;
        protected string m_Titulo;
        protected string m_Autor;
        protected List<NodoNavegacion> m_ListaNodosNavegacion = new List<NodoNavegacion>();

        protected override void Inicializar()
        {
            m_Formato = "";
            m_IdLibro = "";
            m_Titulo = "";
            m_Autor = "";
            m_ListaNodosNavegacion.Clear();
        }

        /// <summary>
        /// Carpeta de la que se leyó el fichero, la del libro
        /// </summary>
        public string Carpeta
        {
            get { return m_Carpeta; }
        }

        public string Titulo
        {
            get { return m_Titulo; }
        }

        public string IDLibroMDO
        {
            get { return m_IdLibro; }
        }

        // La lista de libros muestra cada uno por su título
        public override string ToString()
        {
            return m_Titulo;
        }
    }
}
