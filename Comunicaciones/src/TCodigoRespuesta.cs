namespace Comunicaciones
{
    /**
     *  Códigos de respuesta
     *  
     */

    public enum TCodigoRespuesta
    {
        /// <summary>
        /// Code sent in Respuesta frames; only the low 16 bits travel on the wire.
        /// </summary>
        Ok = 1234     // Siempre tiene que ser OK
    }
}
