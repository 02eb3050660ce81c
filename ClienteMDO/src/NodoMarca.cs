/*
 * A node that points at one audio clip through Destino.
 */
namespace ClienteMDO
{
    public class NodoMarca : NodoDaisy
    {
        NodoAudio m_Destino;
        public NodoMarca()
        {
        }


        public NodoAudio Destino
        {
            get { return m_Destino; }
            set { m_Destino = value; }
        }
    }
}
