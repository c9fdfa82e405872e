using System;
using Privenex.DamNet;
using System.Windows.Forms;

namespace Privenex.ProcesoExcelSufijos
{
    static class Program
    {
        internal static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Set only in Main. ShowDialogInvoke dereferences it, so it must be assigned before any
        /// call.
        /// </summary>
        public static Form MainForm { get; private set; }

        /// <summary>
        /// Obtiene el numero de version de la aplicacion
        /// </summary>
        public static Version VersionAplicacion
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        /// <summary>
        /// Obtiene el nombre de la aplicacion
        /// </summary>
        public static string NombreAplicacion
        {
            get
            {
                return "Proceso Sufijos de Valor v" + VersionAplicacion.ToString() + " (" + ObtenerFechaDeVersion(VersionAplicacion).ToShortDateString() + ")";
            }
        }


        /// <summary>
        /// Obtiene la fecha en que se genero el ejecutable de la aplicacion
        /// </summary>
        private static DateTime ObtenerFechaDeVersion(Version version)
        {
            // Build counts days since the base and Revision counts two-second steps. For example,
            // Build 31 and Revision 1800 give 31 days plus 3600 seconds, one hour.
            TimeSpan ts = TimeSpan.FromDays(version.Build);
            ts = ts.Add(TimeSpan.FromSeconds(2 * version.Revision));
            return new DateTime(2000, 1, 1, 0, 0, 0) + ts; //To be as precise as possible, add the year 2000 plus the number of days noted in Build and then multiply the value of Revision with 2. This new value should be added to the date 00:00:00 January 1 2000.
        }
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // ThreadException catches errors from the UI message loop, and the app keeps running
            // after the message. UnhandledException covers other threads, where the runtime is
            // ending the process, hence the closing message and Exit.
            Application.ThreadException += Application_ThreadException;
            System.AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            log4net.Config.XmlConfigurator.Configure();

            // Read once at startup. If this throws, the process ends before any form shows.
            ConnectionString = new DamNetMain().getDatosConexion("INTERNOS").ConnectionStringNet;

            MainForm = new Form1();

            Application.Run(MainForm);
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            var ex = e.Exception;
            // Unwraps one level so the log shows the static initializer's own error instead of the
            // wrapper.
            if (ex is System.TypeInitializationException)
                ex = ex.InnerException;
            log.Fatal("Excepcion sin manejar", ex);
            MessageBox.Show("Error: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {

            if (e.ExceptionObject is Exception ex)
            {
                if (ex is TypeInitializationException)
                    ex = ex.InnerException;
                log.Fatal("Excepcion sin manejar", ex);
                MessageBox.Show("Error. Se debe cerrar la aplicacion: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
                MessageBox.Show("Error. Se debe cerrar la aplicacion. No se encontro la excepcion", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Application.Exit();
        }

        internal static string ConnectionString;

    }
}
