/*
 * Collects every DAISY book and zip file under a folder tree into one untyped list. The list holds
 * parsed FicheroNCX objects and FileInfo objects side by side, so readers must check each item's
 * type.
 */
using System.Collections;
using System.IO;

namespace ClienteMDO
{
    /// <summary>
    /// Libros de una carpeta y sus subcarpetas: libros DAISY 3 (por su fichero NCX)
    /// y libros zip.
    /// </summary>
    class Biblioteca
    {
        ArrayList m_Titulos = new ArrayList();

        public void BuscarLibros(string Carpeta)
        {
            // Each search replaces the previous results.
            m_Titulos.Clear();

            foreach (string unFichero in Directory.GetFiles(Carpeta, "*.ncx", SearchOption.AllDirectories))
            {
                FicheroNCX unLibro = new FicheroNCX();
                // An NCX file that is missing or malformed is left out of the list.
                if (unLibro.ProcesarFichero(Path.GetDirectoryName(unFichero), Path.GetFileName(unFichero)) == TRes.RES_OK)
                {
                    m_Titulos.Add(unLibro);
                }
            }

            foreach (string unFichero in Directory.GetFiles(Carpeta, "*.zip", SearchOption.AllDirectories))
            {
                m_Titulos.Add(new FileInfo(unFichero));
            }
        }

        public ArrayList Titulos
        {
            get { return m_Titulos; }
        }
    }
}
