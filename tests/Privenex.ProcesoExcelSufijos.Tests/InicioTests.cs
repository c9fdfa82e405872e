/*
 * Tests that start the application through Program.Main or Form1, check the update lookup done on
 * load, and check that Log4NetLogger maps each NivelLog to a log4net level. Before each run, the
 * update XML is written to a relative file in the working directory, or deleted.
 * CorrerCerrandoDialogos runs the UI on an STA thread while the test thread polls
 * Application.OpenForms. It records and closes every other visible form, and closes Form1 once it
 * has stood alone and visible for ten consecutive polls.
 */
using log4net.Appender;
using log4net.Core;
using Privenex.ControlesPersonalisados;
using Privenex.ProcesoExcelSufijos.DA;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Privenex.ProcesoExcelSufijos.Tests
{
    /// <summary>
    /// Arranque del programa, busqueda de actualizaciones al cargar y el logger de log4net.
    /// El XML de actualizacion es el archivo relativo que nombra el App.config de las pruebas.
    /// </summary>
    public class InicioTests
    {
        private const string ArchivoActualizacion = "actualizacion-prueba.xml";

        public InicioTests()
        {
            // Forces AyudaSufijos' static setup to run before Program or Form1 is touched, since
            // these tests use nothing else from it.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(AyudaSufijos).TypeHandle);
        }

        private static void EscribirActualizacion(string version)
        {
            // A null version deletes the file, so the lookup on load fails and shows its error
            // dialog.
            if (version == null)
                File.Delete(ArchivoActualizacion);
            else
                File.WriteAllText(ArchivoActualizacion, $"<actualizacion><newversion>{version}</newversion><url>http://127.0.0.1/setup.exe</url></actualizacion>");
        }

        /// <summary>
        /// Corre accion en un hilo STA y cierra cada dialogo que se abra (salvo el de progreso y
        /// Form1), devolviendo sus titulos y textos. Termina cuando Form1 queda sola y visible.
        /// </summary>
        private static List<string> CorrerCerrandoDialogos(Action accion)
        {
            var dialogos = new List<string>();
            Exception error = null;
            // The exception is captured and asserted after the thread ends, because one thrown on
            // a worker thread would not fail the test otherwise.
            var hilo = new Thread(() => { try { accion(); } catch (Exception ex) { error = ex; } });
            // WinForms and its common dialogs need a single-threaded apartment.
            hilo.SetApartmentState(ApartmentState.STA);
            hilo.Start();
            var estable = 0;
            while (!hilo.Join(100))
            {
                var abiertos = Application.OpenForms.Cast<Form>().ToList();
                foreach (var f in abiertos.Where(f => !(f is Form1) && !(f is ProgressDialog) && f.Visible))
                {
                    dialogos.Add(f.Text + ": " + string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)));
                    // Forms belong to the UI thread, so Close is marshalled with BeginInvoke
                    // instead of being called from the polling thread.
                    f.BeginInvoke(new Action(f.Close));
                }
                var form1 = abiertos.OfType<Form1>().FirstOrDefault();
                // Any other open form resets the counter. With 100 ms joins, ten stable polls are
                // about one second of Form1 alone before it is closed.
                estable = form1 != null && form1.Visible && abiertos.Count == 1 ? estable + 1 : 0;
                if (estable == 10)
                    form1.BeginInvoke(new Action(form1.Close));
            }
            Assert.Null(error);
            return dialogos;
        }

        [Fact]
        public void ArrancaConLaConexionDeDamNetYAbreLaVentanaPrincipal()
        {
            EscribirActualizacion("1.0");
            string titulo = null;
            var dialogos = CorrerCerrandoDialogos(() =>
            {
                // Main is non-public and static, so it is invoked by reflection. It returns only
                // after Form1 has been closed by the polling loop.
                typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                titulo = Program.MainForm.Text;
            });

            Assert.Empty(dialogos);
            Assert.Equal(Program.NombreAplicacion, titulo);
            Assert.StartsWith("Proceso Sufijos de Valor v1.0.", titulo);
            // The connection string Main builds comes from the test configuration and must match
            // it exactly.
            Assert.Equal("Data Source=127.0.0.1,14330;Initial Catalog=PruebasInicio;User ID=sa;Password=x", Program.ConnectionString);
        }

        [Theory]
        [InlineData("99.0", "Actualizacion disponible")]
        [InlineData("la misma", null)]
        [InlineData(null, "Hubo un error al consultar la actualizacion")]
        public void AlCargarBuscaActualizaciones(string versionPublicada, string dialogoEsperado)
        {
            // "la misma" publishes the running version, so no update dialog should appear.
            EscribirActualizacion(versionPublicada == "la misma" ? Program.VersionAplicacion.ToString() : versionPublicada);
            var dialogos = CorrerCerrandoDialogos(() => Application.Run(new Form1()));

            if (dialogoEsperado == null)
                Assert.Empty(dialogos);
            else
                Assert.Contains(dialogos, d => d.Contains(dialogoEsperado));
        }

        [Theory]
        [InlineData(NivelLog.Debug, "DEBUG")]
        [InlineData(NivelLog.Info, "INFO")]
        [InlineData(NivelLog.Warning, "WARN")]
        [InlineData(NivelLog.Error, "ERROR")]
        [InlineData(NivelLog.Fatal, "FATAL")]
        public void Log4NetLoggerEscribeCadaNivel(NivelLog nivel, string nivelLog4Net)
        {
            var memoria = new MemoryAppender();
            // The memory appender is attached to the repository of Log4NetLogger's assembly, so
            // the logger's events are captured there.
            log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Log4NetLogger).Assembly), memoria);
            var error = new InvalidOperationException("detalle");

            new Log4NetLoggerFactory().CrearLogger("PruebaNiveles").EscribirLog(nivel, "mensaje", error);

            // Events are filtered by logger name, so events from other loggers in the same
            // repository don't break Single.
            var evento = Assert.Single(memoria.GetEvents(), e => e.LoggerName == "PruebaNiveles");
            Assert.Equal(nivelLog4Net, evento.Level.Name);
            Assert.Equal("mensaje", evento.RenderedMessage);
            Assert.Same(error, evento.ExceptionObject);
        }
    }
}
