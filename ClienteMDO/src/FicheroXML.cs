using System.IO;
using System.Xml;

namespace ClienteMDO
{
    /// <summary>
    /// Base de los ficheros XML de un libro. Recorre el fichero y entrega cada etiqueta
    /// de inicio, de fin y cada texto a la clase derivada.
    /// </summary>
    abstract class FicheroXML
    {
        protected XmlReader m_Reader;
        protected string m_Carpeta;
        protected string m_Fichero;

        protected abstract void Inicializar();
        protected abstract void ProcesarInicioNodo();
        protected abstract bool ProcesarFinNodo();
        protected abstract void ProcesarTexto();
        protected abstract void FicheroProcesado();

        public TRes ProcesarFichero(string Carpeta, string Fichero)
        {
            m_Carpeta = Carpeta;
            m_Fichero = Fichero;
            Inicializar();

            string Ruta = Path.Combine(Carpeta, Fichero);
            if (!File.Exists(Ruta))
            {
                return TRes.RES_FICHERONOENCONTRADO;
            }

            // Los NCX y SMIL nombran una DTD externa: se ignora y no se descarga nada
            XmlReaderSettings Opciones = new XmlReaderSettings();
            Opciones.DtdProcessing = DtdProcessing.Ignore;
            Opciones.XmlResolver = null;
            Opciones.CloseInput = true;

            try
            {
                using (m_Reader = XmlReader.Create(File.OpenRead(Ruta), Opciones))
                {
                    bool Seguir = true;
                    while (Seguir && m_Reader.Read())
                    {
                        switch (m_Reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                ProcesarInicioNodo();
                                break;
                            case XmlNodeType.EndElement:
                                Seguir = ProcesarFinNodo();
                                break;
                            case XmlNodeType.Text:
                                ProcesarTexto();
                                break;
                        }
                    }
                }
            }
            catch (XmlException)
            {
                return TRes.RES_FICHERONOPROCESADO;
            }

            FicheroProcesado();
            return TRes.RES_OK;
        }
    }
}
