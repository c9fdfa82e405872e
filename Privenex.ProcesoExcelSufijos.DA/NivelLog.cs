/*
 * Log severity levels for ILogger.EscribirLog, from Debug up to Fatal.
 */
namespace Privenex.ProcesoExcelSufijos.DA
{
    public enum NivelLog
    {
        Debug,
        Info,
        Warning,
        Error,
        Fatal,
    }
}
