namespace Privenex.ProcesoExcelSufijos
{
    /// <summary>
    /// Crea loggers de log4net con el nombre pedido.
    /// </summary>
    public class Log4NetLoggerFactory : DA.ILoggerFactory
    {
        public DA.ILogger CrearLogger(string nombre)
        {
            return new Log4NetLogger(nombre);
        }
    }
}
