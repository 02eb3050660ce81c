/*
 * Tests the frame codec. TramaInputMDO assembles frames one byte at a time and flags bad ids or
 * sizes, and TramaOutputMDO writes a one-byte id, a big-endian two-byte payload length and then
 * the payload.
 */
using System.IO;
using Comunicaciones;
using Xunit;

namespace Pruebas
{
    public class PruebasTramas
    {
        /// <summary>
        /// Feeds the bytes one at a time and returns the same object, so a test can keep feeding
        /// it.
        /// </summary>
        static TramaInputMDO Procesar(TramaInputMDO trama, params byte[] bytes)
        {
            foreach (byte b in bytes)
            {
                trama.ProcesarByte(b);
            }
            return trama;
        }

        [Fact]
        public void TramaInputCompletaTramasSeguidasYRechazaIdOTamanioFueraDeRango()
        {
            TramaInputMDO trama = Procesar(new TramaInputMDO(), (byte)TramaMDO.TIdTrama.EnvioCompletado, 0, 0);
            Assert.True(trama.TramaCompleta);
            Assert.Equal(TramaMDO.TIdTrama.EnvioCompletado, trama.Id);

            // The same object takes a new frame once the previous one is complete.
            Procesar(trama, (byte)TramaMDO.TIdTrama.Respuesta, 0, 4, 0, 0, 0, 2);
            Assert.True(trama.TramaCompleta);
            Assert.Equal(TramaMDO.TRespuesra.RESP_NOHAYESPACIO, trama.CodigoRespuesta);
            Procesar(trama, (byte)TramaMDO.TIdTrama.PorCientoCompletado, 0, 1);
            // The header announces one payload byte, so the frame stays open until that byte
            // arrives.
            Assert.False(trama.TramaCompleta);
            Procesar(trama, 50);
            Assert.True(trama.TramaCompleta);
            Assert.Equal(TramaMDO.TIdTrama.PorCientoCompletado, trama.Id);
            Assert.Equal(50, trama.byteData);

            // A bad id is flagged on the first byte.
            Assert.True(Procesar(new TramaInputMDO(), (byte)TramaMDO.TIdTrama.PrimerComando).HayError);
            Assert.True(Procesar(new TramaInputMDO(), (byte)TramaMDO.TIdTrama.UltimoComando).HayError);
            // 0x61A9 is 25001 and is rejected, while 0x61A8, which is 25000, is accepted.
            Assert.True(Procesar(new TramaInputMDO(), (byte)TramaMDO.TIdTrama.TrozoFichero, 0x61, 0xA9).HayError);
            Assert.False(Procesar(new TramaInputMDO(), (byte)TramaMDO.TIdTrama.TrozoFichero, 0x61, 0xA8).HayError);
        }

        [Fact]
        public void TramaOutputEscribeTamaniosYNumerosBigEndianYDejaVaciaLaQueNoCabe()
        {
            TramaOutputMDO trama = new TramaOutputMDO();
            trama.PrepararPreguntaEspacioDisponible(0x01020304);
            Assert.Equal(7, trama.Length);
            Assert.Equal(new byte[] { (byte)TramaMDO.TIdTrama.EspacioDisponible, 0, 4, 1, 2, 3, 4 },
                new System.ArraySegment<byte>(trama.Buffer, 0, 7));

            trama.PrepararCrearCarpeta(new string('a', 300));
            // 300 characters give a length field of 0x012C and 3 + 300 = 303 bytes in all.
            Assert.Equal(303, trama.Length);
            Assert.Equal(new byte[] { (byte)TramaMDO.TIdTrama.CrearCarpeta, 0x01, 0x2C },
                new System.ArraySegment<byte>(trama.Buffer, 0, 3));

            trama.PrepararPreguntaAceptaLibro(new string('a', 25001));
            // A payload that does not fit leaves the frame empty rather than cut short.
            Assert.Equal(0, trama.Length);

            // Un error de lectura no es el final del fichero
            Assert.Throws<IOException>(() => trama.PrepaparTrozoDefichero(new LectorRoto()));
        }

        class LectorRoto : BinaryReader
        {
            public LectorRoto() : base(new MemoryStream()) { }
            public override int Read(byte[] buffer, int index, int count) { throw new IOException(); }
        }
    }
}
