/*
 * Holds one audio clip from a SMIL par: the audio file path, the content node it belongs to, and
 * its start and end times. The times are stored as raw attribute strings and converted only on the
 * first read of ClipStart or ClipEnd, then cached. ParsearTiempo does the conversion with a
 * character state machine. It accepts clock values (s, m:s, h:m:s, each with an optional fraction
 * after the last part), an optional 'npt=' prefix, and decimal timecounts with an h, min, s or ms
 * unit, always yielding seconds.
 */
namespace ClienteMDO
{
    public class NodoAudio : NodoDaisy
    {
        NodoContenido m_Contenido;
        string m_Src;
        string m_StringClipStart;
        string m_StringClipEnd;
        /// <summary>
        /// -1 marks a time that has not been parsed yet. ParsearTiempo never yields a negative
        /// value and leaves 0 when it fails, so a failed parse caches 0 and is not retried.
        /// </summary>
        float m_ClipStart = -1;
        float m_ClipEnd = -1;

        public NodoAudio()
        {
            // Fixes the node kind to Audio; Tipo is inherited from NodoDaisy.
            Tipo = TipoNodoDaisy.Audio;
        }


        public NodoContenido Contenido
        {
            get { return m_Contenido; }
            set { m_Contenido = value; }
        }

        public string Src
        {
            get { return m_Src; }
            set { m_Src = value; }
        }

        /// <summary>
        /// Write-only; a new string set after ClipStart has been read is not reparsed, because the
        /// cached value is no longer -1.
        /// </summary>
        public string StringClipStart
        {
            set { m_StringClipStart = value; }
        }
        public string StringClipEnd
        {
            set { m_StringClipEnd = value; }
        }

        /// <summary>
        /// Each state names the input read so far: E_N, E_NP and E_NPT spell the 'npt' prefix, DP
        /// stands for a colon, PUNTO for a dot, FRACION for fraction digits, and the final letters
        /// for the unit read so far. Only the states handled in the closing switch are valid places
        /// for the string to end.
        /// </summary>
        private enum TEstadoParser
        {
            E_INICIO,
            E_N,
            E_NP,
            E_NPT,
            E_NPTIGUAL,
            E_NUMERO,
            E_NUM_DP,   //  n:
            E_NUM_DP_NUM, // n:n
            E_NUM_DP_NUM_DP, // n:n:
            E_NUM_DP_NUM_DP_NUM, // n:n:n
            E_PARTEENTERA_PUNTO,  // n:n:n.
            E_PARTEENTERA_PUNTO_FRACION, // n:n:n.n
            E_NUM_PUNTO,   // n.
            E_NUM_PUNTO_FRACION, // n.n
            E_NUM_PUNTO_FRACION_H,
            E_NUM_PUNTO_FRACION_S,
            E_NUM_PUNTO_FRACION_M,
            E_NUM_PUNTO_FRACION_MS,
            E_NUM_PUNTO_FRACION_MI,
            E_NUM_PUNTO_FRACION_MIN,
            E_ERROR

        }

        /// <summary>
        /// Reads src one char at a time; each state accepts only certain next chars and returns
        /// RES_INVALIDARG at the first one that does not fit. Whole numbers build up in Acumulador
        /// and shift into AcumuladorMin and AcumuladorHora as colons appear; fraction digits build
        /// in AcumuladorFraccion, with Divisor as its power of ten. A null src throws when
        /// enumerated, and an empty one ends in E_INICIO and is rejected.
        /// </summary>
        private static TRes ParsearTiempo(string src, out float Res)
        {
            TEstadoParser Estado = TEstadoParser.E_INICIO;
            float AcumuladorHora = 0;
            float AcumuladorMin = 0;
            float Acumulador = 0;
            float AcumuladorFraccion = 0;
            int Divisor = 0;
            Res = 0;

            foreach (char c in src)
            {

                switch (Estado)
                {

                    // A digit starts a number directly; 'n' starts the optional 'npt=' prefix,
                    // which must be followed by a digit.
                    case TEstadoParser.E_INICIO:
                        if (char.IsDigit(c))
                        {
                            Acumulador = c - '0';
                            Estado = TEstadoParser.E_NUMERO;
                        }
                        else if (c == 'n')
                        {
                            Estado = TEstadoParser.E_N;
                        }
                        else
                        {
                            return TRes.RES_INVALIDARG;
                        }
                        break;

                    case TEstadoParser.E_N:
                        if (c == 'p')
                        {
                            Estado = TEstadoParser.E_NP;
                        }
                        else
                        {
                            return TRes.RES_INVALIDARG;
                        }
                        break;

                    case TEstadoParser.E_NP:
                        if (c == 't')
                        {
                            Estado = TEstadoParser.E_NPT;
                        }
                        else
                        {
                            return TRes.RES_INVALIDARG;
                        }
                        break;

                    case TEstadoParser.E_NPT:
                        if (c == '=')
                        {
                            Estado = TEstadoParser.E_NPTIGUAL;
                        }
                        else
                        {
                            return TRes.RES_INVALIDARG;
                        }
                        break;

                    case TEstadoParser.E_NPTIGUAL:
                        if (char.IsDigit(c))
                        {
                            Acumulador = c - '0';
                            Estado = TEstadoParser.E_NUMERO;
                        }
                        else
                        {
                            return TRes.RES_INVALIDARG;
                        }
                        break;

                    // After the first number, a colon makes it the minutes of m:s and a dot starts
                    // a fraction. A letter here is rejected, so a unit needs a fraction: '12.0s'
                    // parses but '12s' does not.
                    case TEstadoParser.E_NUMERO:
                        if (char.IsDigit(c))
                        {
                            Acumulador = Acumulador * 10 + c - '0';
                        }
                        else if (c == ':')
                        {
                            Estado = TEstadoParser.E_NUM_DP;
                        }
                        else if (c == '.')
                        {
                            Estado = TEstadoParser.E_NUM_PUNTO;
                        }
                        else
                        {
                            return TRes.RES_INVALIDARG;
                        }
                        break;

                    case TEstadoParser.E_NUM_DP:
                        if (char.IsDigit(c))
                        {
                            // The first number becomes minutes once a second number starts.
                            AcumuladorMin = Acumulador;
                            Acumulador = c - '0';
                            Estado = TEstadoParser.E_NUM_DP_NUM;
                        }
                        else
                        {
                            return TRes.RES_INVALIDARG;
                        }
                        break;

                    case TEstadoParser.E_NUM_DP_NUM:
                        if (char.IsDigit(c))
                        {
                            Acumulador = Acumulador * 10 + c - '0';
                        }
                        else if (c == ':')
                        {
                            Estado = TEstadoParser.E_NUM_DP_NUM_DP;
                        }
                        else if (c == '.')
                        {
                            // A dot after m:s starts a fraction that goes on the seconds, with
                            // hours still 0.
                            Estado = TEstadoParser.E_PARTEENTERA_PUNTO;
                        }
                        else
                        {
                            return TRes.RES_INVALIDARG;
                        }
                        break;

                    case TEstadoParser.E_NUM_DP_NUM_DP:
                        if (char.IsDigit(c))
                        {
                            // On the third number every value shifts up: hours from the old
                            // minutes, minutes from the old seconds. No part is range-checked, so
                            // '1:75' gives 60 + 75 = 135.
                            AcumuladorHora = AcumuladorMin;
                            AcumuladorMin = Acumulador;
                            Acumulador = c - '0';
                            Estado = TEstadoParser.E_NUM_DP_NUM_DP_NUM;
                        }
                        else
                        {
                            return TRes.RES_INVALIDARG;
                        }
                        break;

                    case TEstadoParser.E_NUM_DP_NUM_DP_NUM:
                        if (char.IsDigit(c))
                        {
                            Acumulador = Acumulador * 10 + c - '0';
                        }
                        else if (c == '.')
                        {
                            Estado = TEstadoParser.E_PARTEENTERA_PUNTO;
                        }
                        else
                        {
                            return TRes.RES_INVALIDARG;
                        }
                        break;

                    // A dot must be followed by at least one digit; Divisor starts at 10 and gains
                    // a factor of 10 per further digit, so '.25' adds 25 / 100 = 0.25.
                    case TEstadoParser.E_PARTEENTERA_PUNTO:
                        if (char.IsDigit(c))
                        {
                            AcumuladorFraccion = c - '0';
                            Divisor = 10;
                            Estado = TEstadoParser.E_PARTEENTERA_PUNTO_FRACION;
                        }
                        else
                        {
                            return TRes.RES_INVALIDARG;
                        }
                        break;

                    // Clock values take no unit, so any non-digit after their fraction is
                    // rejected.
                    case TEstadoParser.E_PARTEENTERA_PUNTO_FRACION:
                        if (char.IsDigit(c))
                        {
                            AcumuladorFraccion = AcumuladorFraccion * 10 + c - '0';
                            Divisor *= 10;
                        }
                        else
                        {
                            return TRes.RES_INVALIDARG;
                        }
                        break;

                    case TEstadoParser.E_NUM_PUNTO:
                        if (char.IsDigit(c))
                        {
                            AcumuladorFraccion = c - '0';
                            Divisor = 10;
                            Estado = TEstadoParser.E_NUM_PUNTO_FRACION;
                        }
                        else
                        {
                            return TRes.RES_INVALIDARG;
                        }
                        break;

                    case TEstadoParser.E_NUM_PUNTO_FRACION:
                        if (char.IsDigit(c))
                        {
                            AcumuladorFraccion = AcumuladorFraccion * 10 + c - '0';
                            Divisor *= 10;
                        }
                        else
                        {
                            // A letter after a decimal number picks the unit: 'h' and 's' are
                            // complete at once, while 'm' must go on to 'min' or 'ms'.
                            switch (c)
                            {
                                case 'h':
                                    Estado = TEstadoParser.E_NUM_PUNTO_FRACION_H;
                                    break;
                                case 'm':
                                    Estado = TEstadoParser.E_NUM_PUNTO_FRACION_M;
                                    break;
                                case 's':
                                    Estado = TEstadoParser.E_NUM_PUNTO_FRACION_S;
                                    break;
                                default:
                                    return TRes.RES_INVALIDARG;
                            }
                        }
                        break;

                    case TEstadoParser.E_NUM_PUNTO_FRACION_M:
                        if (c == 'i')
                        {   
                            Estado = TEstadoParser.E_NUM_PUNTO_FRACION_MI;
                        }
                        else if (c == 's')
                        {
                            Estado = TEstadoParser.E_NUM_PUNTO_FRACION_MS;
                        }
                        else
                        {
                            return TRes.RES_INVALIDARG;
                        }
                        break;

                    case TEstadoParser.E_NUM_PUNTO_FRACION_MI:
                        if (c == 'n')
                        {
                            Estado = TEstadoParser.E_NUM_PUNTO_FRACION_MIN;
                        }
                        else
                        {
                            return TRes.RES_INVALIDARG;
                        }
                        break;

                    // Nothing may follow a complete unit
                    default:
                        return TRes.RES_INVALIDARG;
                }

            }

            // La cadena acabó convirtiendo su contenido. Fijarse en qué estado acabó el parser
                switch(Estado)
                {
                    // A bare number is seconds: '45' gives 45, and 'npt=45' gives the same.
                    case TEstadoParser.E_NUMERO:
                        Res = Acumulador;
                        break;

                    // '2:05' gives 2 * 60 + 5 = 125.
                    case TEstadoParser.E_NUM_DP_NUM:
                        Res = AcumuladorMin * 60 + Acumulador;
                        break;

                    // '1:02:03' gives 1 * 3600 + 2 * 60 + 3 = 3723.
                    case TEstadoParser.E_NUM_DP_NUM_DP_NUM:
                        Res = AcumuladorHora * 3600 + AcumuladorMin * 60 + Acumulador;
                        break;

                    // '12.5' with no unit is read as seconds, giving 12.5.
                    case TEstadoParser.E_NUM_PUNTO_FRACION:
                        Res = Acumulador + (AcumuladorFraccion / Divisor);
                        break;

                    // Covers both h:m:s.f and m:s.f, where AcumuladorHora is still 0. A trace of
                    // '1:02:03.5' gives hours 1, minutes 2, Acumulador 3 and fraction 5 / 10, so
                    // 3600 + 120 + 3 + 0.5 = 3723.5.
                    case TEstadoParser.E_PARTEENTERA_PUNTO_FRACION:
                        Res = AcumuladorHora * 3600 + AcumuladorMin * 60 + Acumulador + (AcumuladorFraccion / Divisor);
                        break;

                    // '1.5h' gives 1.5 * 3600 = 5400.
                    case TEstadoParser.E_NUM_PUNTO_FRACION_H:
                        Res = Acumulador + (AcumuladorFraccion / Divisor);
                        Res = Res * 3600;
                        break;

                    // '1.5min' gives 1.5 * 60 = 90.
                    case TEstadoParser.E_NUM_PUNTO_FRACION_MIN:
                        Res = Acumulador + (AcumuladorFraccion / Divisor);
                        Res = Res * 60;
                        break;

                    case TEstadoParser.E_NUM_PUNTO_FRACION_S:
                        Res = Acumulador + (AcumuladorFraccion / Divisor);
                        break;

                    // '2.5ms' gives 2.5 / 1000 = 0.0025.
                    case TEstadoParser.E_NUM_PUNTO_FRACION_MS:
                        Res = Acumulador + (AcumuladorFraccion / Divisor);
                        Res = Res / 1000;
                        break;

                    // The string stopped mid-token, as in '12.', 'npt=', '1.5m' or an empty
                    // string; Res is left at 0.
                    default:
                        return TRes.RES_INVALIDARG;
                }

                return TRes.RES_OK;

        }

        public float ClipStart
        {
            get
            {
                // Parses only on the first read; the TRes result is ignored, so an unparsable
                // string reads as 0 from then on. StringClipStart must be set first, since a null
                // string throws in ParsearTiempo.
                if (m_ClipStart == -1)
                {
                    ParsearTiempo(m_StringClipStart, out m_ClipStart);
                }

                return m_ClipStart;
            }
        }
        public float ClipEnd
        {
            get
            {
                // Same lazy parse and caching as ClipStart, applied to the end string.
                if (m_ClipEnd == -1)
                {
                    ParsearTiempo(m_StringClipEnd, out m_ClipEnd);
                }

                return m_ClipEnd;
            }
        }
    }
}
