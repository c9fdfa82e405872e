/*
 * Declares a factory that creates an ILogger from a given name.
 */
namespace Privenex.ProcesoExcelSufijos.DA
{
    public interface ILoggerFactory
    {
        ILogger CrearLogger(string nombre);
    }
}
