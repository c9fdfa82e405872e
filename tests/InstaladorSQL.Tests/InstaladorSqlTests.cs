/*
 * Copies the built installer into a new temporary folder for each test and points its config at a
 * uniquely named database and a chosen list of scripts. It then runs the executable under mono and
 * checks its console output, its exit code, its log file and the database contents. The
 * constructor must finish before Correr runs, because Correr edits the copied config file in
 * place. Escalar then queries through the same connection string, so it sees exactly what the
 * installer wrote.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace InstaladorSQL.Tests
{
    /// <summary>
    /// Corre el InstaladorSQL.exe compilado, con su config apuntando a una base nueva del stand-in de SQL
    /// Server (127.0.0.1,14330), como lo corre el usuario.
    /// </summary>
    public class InstaladorSqlTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so the name works as a plain
        /// identifier. Because xUnit makes a new instance for each test, no two tests share a
        /// database.
        /// </summary>
        private readonly string baseDatos = "Instalador" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Each test gets its own copy of the executable, so config edits, update scripts and logs
        /// never leak between tests. Dispose removes the whole folder.
        /// </summary>
        private readonly string carpeta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This is rebuilt on every read from the per-instance database name. Correr writes it into
        /// the config and Escalar connects with it, so both reach the same database.
        /// </summary>
        private string ConnectionString => $"Data Source=127.0.0.1,14330;Initial Catalog={baseDatos};User ID=sa;Password=x";

        public InstaladorSqlTests()
        {
            // tests/InstaladorSQL.Tests/bin/<Configuracion>/net48 -> InstaladorSQL/bin/<Configuracion>/net48
            var salida = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            // Five Parent steps climb from net48, through the configuration folder, bin, the test
            // project and tests, up to the repository root. If the output layout gains or loses a
            // level, this count has to change.
            var raiz = salida.Parent.Parent.Parent.Parent.Parent.FullName;
            // salida.Parent.Name is the configuration folder, for example Debug. The test
            // therefore copies the installer built in the same configuration as itself.
            var exe = Path.Combine(raiz, "InstaladorSQL", "bin", salida.Parent.Name, "net48");
            foreach (var archivo in Directory.GetFiles(exe, "*", SearchOption.AllDirectories))
            {
                // Dropping the source folder and its separator keeps the relative path. For
                // example, net48/es/x.dll is copied to es/x.dll under carpeta, so satellite
                // folders keep their layout.
                var destino = Path.Combine(carpeta, archivo.Substring(exe.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(destino));
                File.Copy(archivo, destino);
            }
        }

        /// <summary>
        /// Rewrites the copied config, runs the installer once and returns all of its standard
        /// output and its exit code. Script paths are written as given, so relative ones like
        /// "scripts/..." or "roto.sql" must resolve against the installer's own folder.
        /// </summary>
        private (string salida, int codigo) Correr(string[] scripts, XElement update = null)
        {
            var pathConfig = Path.Combine(carpeta, "InstaladorSQL.exe.config");
            var config = XDocument.Load(pathConfig);
            // Only the first add element under connectionStrings is rewritten.
            config.Root.Element("connectionStrings").Element("add").SetAttributeValue("connectionString", ConnectionString);
            var instalador = config.Root.Element("instaladorSql");
            // ReplaceNodes drops every script entry the built config carried. Only the given
            // scripts are listed, in array order, which the failure test relies on to put the
            // broken script first.
            instalador.Element("scripts").ReplaceNodes(scripts.Select(s => new XElement("script", new XAttribute("path", s))));
            if (update != null)
                instalador.Add(update);
            config.Save(pathConfig);

            var inicio = new ProcessStartInfo("mono", Path.Combine(carpeta, "InstaladorSQL.exe"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                // Como lo corre el README, desde otra carpeta que la del exe
                WorkingDirectory = Path.GetTempPath()
            };
            using (var proceso = Process.Start(inicio))
            {
                // Una tecla para el Console.ReadKey del camino de error.
                proceso.StandardInput.WriteLine();
                // Closing input after that one line gives any further read an end of stream, so
                // the installer cannot wait forever on the console.
                proceso.StandardInput.Close();
                // Reading all output before waiting keeps a full output pipe from stalling the
                // process while the test blocks in WaitForExit.
                var salida = proceso.StandardOutput.ReadToEnd();
                Assert.True(proceso.WaitForExit(60000));
                return (salida, proceso.ExitCode);
            }
        }

        /// <summary>
        /// Opens a fresh connection for each query and returns the first column of the first row. A
        /// missing table surfaces as a SqlException, which the failure test expects.
        /// </summary>
        private object Escalar(string sql)
        {
            using (var conexion = new SqlConnection(ConnectionString))
            using (var comando = new SqlCommand(sql, conexion))
            {
                conexion.Open();
                return comando.ExecuteScalar();
            }
        }

        [Fact]
        public void InstalaLasTablasDeAsignaciones()
        {
            var (salida, _) = Correr(new[] { "scripts/TablasSufijosExcel.sql" });

            Assert.Contains("Se han ejecutado los scripts correctamente", salida);
            Assert.Equal(0, Convert.ToInt32(Escalar("SELECT COUNT(*) FROM CamposSufijosExcel")));
            Assert.Equal(0, Convert.ToInt32(Escalar("SELECT COUNT(*) FROM ValoresVerdaderosSufijosExcel")));
            Assert.Equal(0, Convert.ToInt32(Escalar("SELECT COUNT(*) FROM AliasComposicionSufijosExcel")));
            // The version row's value comes back as text, so it is compared with the string "1"
            // rather than a number.
            Assert.Equal("1", Escalar("SELECT valor FROM version WHERE propiedad='ProcesoSufijos'"));
        }

        [Fact]
        public void ActualizaSoloConLosScriptsNumeradosPosterioresALaVersion_EnOrden()
        {
            var carpetaUpdate = Path.Combine(carpeta, "update");
            Directory.CreateDirectory(carpetaUpdate);
            // La version guardada es 1: el 1 no corre (fallaria, la tabla todavia no existe), el 10
            // solo da 30 si el 3 corrio antes, y los nombres que no son numeros se ignoran.
            File.WriteAllText(Path.Combine(carpetaUpdate, "1.sql"), "INSERT INTO pasos (n) VALUES (1)");
            File.WriteAllText(Path.Combine(carpetaUpdate, "2.sql"), "CREATE TABLE pasos (n int)\nGO\n");
            File.WriteAllText(Path.Combine(carpetaUpdate, "3.sql"), "INSERT INTO pasos (n) VALUES (3)");
            // With the stored version at 1, only 2, 3 and 10 run, in numeric order: create the
            // table, insert 3, then insert 3 * 10 = 30. In text order "10" would sort before "2"
            // and fail on the missing table.
            File.WriteAllText(Path.Combine(carpetaUpdate, "10.sql"), "INSERT INTO pasos (n) SELECT MAX(n) * 10 FROM pasos");
            File.WriteAllText(Path.Combine(carpetaUpdate, "leame.sql"), "no es sql");

            // The update element names the folder to scan, the version property to compare
            // against, and the database that holds it.
            var (salida, _) = Correr(new[] { "scripts/TablasSufijosExcel.sql" },
                new XElement("update", new XAttribute("path", "update"), new XAttribute("valor", "ProcesoSufijos"), new XAttribute("baseDatos", baseDatos)));

            Assert.Contains("Se han ejecutado los scripts correctamente", salida);
            Assert.Equal(2, Convert.ToInt32(Escalar("SELECT COUNT(*) FROM pasos")));
            Assert.Equal(30, Convert.ToInt32(Escalar("SELECT MAX(n) FROM pasos")));
        }

        [Fact]
        public void UnScriptQueFallaMuestraLaExcepcionYNoSigue()
        {
            // "CREATE TABLE (" is invalid SQL, and GO closes it as its own batch, so the server
            // rejects it.
            File.WriteAllText(Path.Combine(carpeta, "roto.sql"), "CREATE TABLE (\nGO\n");

            // The broken script is listed first, so the install script after it must never run.
            var (salida, codigo) = Correr(new[] { "roto.sql", "scripts/TablasSufijosExcel.sql" });

            Assert.Contains("SqlException", salida);
            Assert.DoesNotContain("Se han ejecutado los scripts correctamente", salida);
            // The installer reports this failure only through its output and its log; the exit
            // code stays 0.
            Assert.Equal(0, codigo);
            // The log is read from the copied executable's folder, not from the working directory
            // the process was started in.
            Assert.Contains("Error al ejecutar los scripts", File.ReadAllText(Path.Combine(carpeta, "logs", "InstaladorSQL.log")));
            Assert.ThrowsAny<SqlException>(() => Escalar("SELECT COUNT(*) FROM CamposSufijosExcel"));
        }

        public void Dispose()
        {
            // The recursive delete removes the copied binaries, the rewritten config, the logs and
            // any update scripts together.
            Directory.Delete(carpeta, true);
        }
    }
}
