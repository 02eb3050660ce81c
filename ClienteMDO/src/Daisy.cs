/*
 * Declares the kinds of node in a Daisy book tree and the integer result codes that parsing and
 * navigation methods return.
 */
namespace ClienteMDO
{
    /// <summary>
    /// NoEstablecido comes first, so it is the value 0 and the default of any unset TipoNodoDaisy
    /// field.
    /// </summary>
    public enum TipoNodoDaisy
    {
        NoEstablecido,
        Header,
        Page,
        Par,
        Texto,
        Audio,
        Marca,
    };

    public enum TRes : int
    {
        RES_OK = 0,
        RES_MISMOFICHERO = 1,
        RES_NOHAYMASNODOS = 2,
        RES_INVALIDARG = 3,
        RES_NOHAYMEMORIA = 4,
        RES_PRINCIPIODEFICHERO = 5,
        RES_FIANLDEFICHERO = 6,
        RES_NODONOENCONTRADO = 7,
        RES_NOINFOPAGINAS = 8,
        RES_FICHERONOENCONTRADO = 9,
        RES_FICHERONOPROCESADO = 10,
        RES_FICHEROVACIO = 11,
        RES_NOHAYMARCAS = 12,
        RES_YAHAYUNAMARCA = 13,
        RES_MARCANOVALIDA = 14,
        RES_NOEXISTEMARCA = 15,
        RES_POSICIONNOVALIDA = 16
    };
}
