using System;

namespace Privenex.ProcesoExcelSufijos.DA
{
    /// <summary>
    /// Sink for the warnings written when a tariff code or a suffix is rejected.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Escribe un log con un detalle del error, con una excepción opcional.
        /// </summary>
        /// <param name="nivel">Nivel de log.</param>
        /// <param name="error">Error que se va a escribir.</param>
        /// <param name="ex">Excepción opcional con la que se produjo el error.</param>
        void EscribirLog(NivelLog nivel, string error, Exception ex = null);
    }
}
