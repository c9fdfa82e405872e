/*
 * Adapts DA.ILogger to log4net by routing each EscribirLog call, according to its NivelLog value,
 * to the matching level method of a logger fetched by name at construction.
 */
using log4net;

namespace Privenex.ProcesoExcelSufijos
{
    public class Log4NetLogger : DA.ILogger
    {
        private readonly ILog log;
        public Log4NetLogger(string nombre)
        {
            log = LogManager.GetLogger(nombre);

        }

        public void EscribirLog(DA.NivelLog nivel, string error, System.Exception ex = null)
        {

            switch (nivel)
            {
                case DA.NivelLog.Debug:
                    log.Debug(error, ex);
                    break;
                case DA.NivelLog.Info:
                    log.Info(error,ex);
                    break;
                case DA.NivelLog.Warning:
                    log.Warn(error, ex);
                    break;
                case DA.NivelLog.Error:
                    log.Error(error, ex);
                    break;
                case DA.NivelLog.Fatal:
                    log.Fatal(error, ex);
                    break;
                // A NivelLog value not listed above is dropped without writing anything, message
                // and exception included.
                default:
                    break;
            }

        }
    }
}
