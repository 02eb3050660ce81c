using System.Collections.Generic;

namespace ClienteMDO
{
    /// <summary>
    /// Lista ordenada de nodos. Cada nodo agregado queda enlazado con el anterior.
    /// </summary>
    public class TablaNodosDaisy
    {
        List<NodoDaisy> m_ListaNodos = new List<NodoDaisy>();

        public void Agregar(NodoDaisy unNodo)
        {
            unNodo.Anterior = (m_ListaNodos.Count > 0) ? m_ListaNodos[m_ListaNodos.Count - 1] : null;
            m_ListaNodos.Add(unNodo);
        }

        public void Inicializar()
        {
            m_ListaNodos.Clear();
        }

        public List<NodoDaisy> ListaNodos
        {
            get { return m_ListaNodos; }
        }
    }
}
