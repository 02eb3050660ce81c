/*
 * Tests the readers of a book's files. FicheroSMIL builds linked tables of content, text and audio
 * nodes, NodoAudio turns clip-time strings into seconds, and FicheroMarcas saves marks and the
 * last position and reads them back.
 */
using System.IO;
using System.Linq;
using ClienteMDO;
using Xunit;

namespace Pruebas
{
    public class PruebasLectores
    {
        [Fact]
        public void FicheroSMILEnlazaCadaParConSuTextoYSusAudios()
        {
            string carpeta = Ayuda.Datos(Path.Combine("Biblioteca", "libro"));
            TablaNodosDaisy contenidos = new TablaNodosDaisy();
            TablaNodosDaisy textos = new TablaNodosDaisy();
            TablaNodosDaisy audios = new TablaNodosDaisy();

            // Reading starts from a link to the first par, and the file's later par is read too.
            Assert.Equal(TRes.RES_OK, new FicheroSMIL().ProcesarFichero(new Enlace(carpeta, "c.smil#p1"), contenidos, textos, audios));

            // Node ids are the folder, a backslash and the link, while an audio Src keeps the
            // file's own forward slash.
            Assert.Equal(new[] { carpeta + "\\c.smil#p1", carpeta + "\\c.smil#p2" }, contenidos.ListaNodos.Select(n => n.Id));
            Assert.Equal(2, textos.ListaNodos.Count);
            Assert.Equal(3, audios.ListaNodos.Count);
            NodoContenido[] par = contenidos.ListaNodos.Cast<NodoContenido>().ToArray();
            NodoAudio[] audio = audios.ListaNodos.Cast<NodoAudio>().ToArray();
            for (int i = 0; i < 2; i++)
            {
                // Each par and its text point at each other.
                Assert.Same(par[i], par[i].Texto.Contenido);
                Assert.Same(textos.ListaNodos[i], par[i].Texto);
            }
            Assert.Equal(carpeta + "\\c.smil#t2", par[1].Texto.Id);
            Assert.Same(audio[0], par[0].PrimerAudio);
            Assert.Same(audio[1], par[1].PrimerAudio);
            // The first par has one audio clip and the second has two, and each clip points back
            // to its par.
            Assert.Equal(new[] { par[0], par[1], par[1] }, audio.Select(a => a.Contenido));
            Assert.Same(audio[1], audio[2].Anterior);
            Assert.Equal(carpeta + "\\c.smil#a3", audio[2].Id);
            Assert.Equal(carpeta + "\\audio/a.mp3", audio[2].Src);
            // These are the start and end of each clip, in order, in seconds.
            Assert.Equal(new float[] { 1.5f, 4, 4, 6, 6, 61.25f }, audio.SelectMany(a => new[] { a.ClipStart, a.ClipEnd }));
        }

        [Fact]
        public void LosTiemposDeClipSeLeenEnSegundosEnTodasLasFormas()
        {
            string[] formas = { "5", "5.25", "1:30", "1:30.5", "1:02:03", "1:02:03.5", "npt=12", "1.5h", "2.5min", "4.5s", "250.0ms", "5s", "1:x" };
            // For example, 1:02:03 is 3600 + 120 + 3 = 3723, 1.5h is 5400 and 250.0ms is 0.25,
            // while the unreadable 1:x gives 0.
            float[] segundos = { 5, 5.25f, 90, 90.5f, 3723, 3723.5f, 12, 5400, 150, 4.5f, 0.25f, 0, 0 };

            Assert.Equal(segundos, formas.Select(forma =>
            {
                NodoAudio audio = new NodoAudio();
                audio.StringClipStart = forma;
                return audio.ClipStart;
            }));
        }

        [Fact]
        public void LasMarcasYLaPosicionSeGuardanYSeRecuperan()
        {
            FicheroMarcas marcas = new FicheroMarcas();
            marcas.CarpetaMarcas = Ayuda.CarpetaTemporal();
            // With nothing saved yet, there is no position to recover.
            Assert.Null(marcas.RecuperarPosicion());

            // The second id holds a non-ASCII letter, a quote and angle brackets, which must all
            // come back unchanged.
            string[] ids = { "libro\\c.smil#a1", "libro\\c.smil#año\"<3>" };
            TablaNodosDaisy tabla = new TablaNodosDaisy();
            NodoAudio audio = null;
            foreach (string id in ids)
            {
                audio = new NodoAudio();
                audio.Id = id;
                NodoMarca marca = new NodoMarca();
                marca.Destino = audio;
                tabla.Agregar(marca);
            }
            marcas.GuardarMarcas(tabla);
            marcas.GuardarPosicion(audio);

            TablaNodosDaisy leidas = new TablaNodosDaisy();
            Assert.Equal(TRes.RES_OK, marcas.ProcesarFicheroMarcas(leidas));
            // The marks read back carry their destinations' ids, in the order they were added.
            Assert.Equal(ids, leidas.ListaNodos.Select(n => n.Id));
            Assert.Equal(ids[1], marcas.RecuperarPosicion());
        }
    }
}
