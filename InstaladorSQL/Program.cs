/*
 * Runs SQL script files against a database whose connection string comes from the configured
 * entity. Main runs each listed script in order. If an update folder and version key are set,
 * RealizarActualizacion compares numbered files with the version stored in the database and
 * applies only newer ones. CorrerScript splits each file on GO lines and sends the pieces over one
 * connection. Any exception ends the run and is printed and logged.
 */
using Privenex.DamNet;

using log4net;
using log4net.Config;

using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;

namespace InstaladorSQL
{
    class Program
    {
        /// <summary>
        /// Assigned in Main before any helper runs, and the helpers log through it.
        /// </summary>
        private static ILog logger;

        private static int ObtenerVersion(string connectionString, string propiedad, string baseDatos)
        {
            logger.Debug("Buscando version");
            // The password is masked only in this builder copy used for logging; the connection
            // below still opens with the original string.
            var datosConexion = new SqlConnectionStringBuilder(connectionString);
            if (!string.IsNullOrEmpty(datosConexion.Password))
            {
                datosConexion.Password = "*****";
            }
            logger.Debug("Connection string " + datosConexion.ConnectionString);
            logger.Debug("Propiedad " + propiedad);
            logger.Debug("Base datos " + baseDatos);
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = connection.CreateCommand())
            {
                connection.Open();
                string queryPrefix = "SELECT valor FROM ";
                if(!string.IsNullOrWhiteSpace(baseDatos))
                {
                    // Closing brackets are doubled so the name stays one quoted identifier, e.g.
                    // "a]b" becomes [a]]b].
                    queryPrefix += "[" + baseDatos.Replace("]", "]]") + "].";
                }
                command.CommandText = queryPrefix + "[dbo].[version] WHERE propiedad=@propiedad";
                command.Parameters.AddWithValue("@propiedad", propiedad);
                string version = (string)command.ExecuteScalar();
                // If no row matches, ExecuteScalar yields null and int.Parse throws; a non-numeric
                // value throws too, and Main catches either.
                return int.Parse(version);
            }
        }

        private static void CorrerScript(string connectionString, string pathArchivo, string baseDatos = null)
        {
            // Relative paths resolve against the executable's folder; an absolute path, as passed
            // from RealizarActualizacion, is kept as is by Path.Combine.
            string pathArchivoCompleto = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), pathArchivo);
            logger.Debug("Corriendo archivo script " + pathArchivoCompleto);
            string script = File.ReadAllText(pathArchivoCompleto);
            // GO is a client-tool separator, not T-SQL, so the file is cut at lines holding only
            // GO in any case, and each piece is sent as its own batch.
            var queries = Regex.Split(script, @"^\s*GO\s*$",
                RegexOptions.Multiline | RegexOptions.IgnoreCase);
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                if(!string.IsNullOrWhiteSpace(baseDatos))
                {
                    // USE applies to the whole connection, so every batch below runs in that
                    // database.
                    using (var comandoBaseDatos = new SqlCommand("USE [" + baseDatos.Replace("]", "]]") + "]", connection))
                    {
                        comandoBaseDatos.ExecuteNonQuery();
                    }
                }
                foreach (var query in queries)
                {
                    if (query.Trim() != "")
                    {
                        using (var command = new SqlCommand(query, connection))
                            command.ExecuteNonQuery();
                    }
                }
            }
        }

        static void Main(string[] args)
        {
            XmlConfigurator.Configure();
            logger = LogManager.GetLogger(typeof(Program));

            try
            {
                ConfiguracionInstaladorSql conf = (ConfiguracionInstaladorSql)ConfigurationManager.GetSection("instaladorSql");
                var dam = new DamNetMain();
                var datos = dam.getDatosConexion(conf.Entidad);
                string connectionString = datos.ConnectionStringNet;
                // Listed scripts run in configuration order in the connection's default database,
                // and the first failure stops the rest.
                foreach (ScriptElement script in conf.Scripts)
                {
                    CorrerScript(connectionString, script.Path);
                }
                if(!string.IsNullOrWhiteSpace(conf.Update.Path) && !string.IsNullOrWhiteSpace(conf.Update.Valor))
                {
                    RealizarActualizacion(connectionString, conf.Update);
                }
                Console.WriteLine("Se han ejecutado los scripts correctamente");
                logger.Info("Se han ejecutado los scripts correctamente");
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
                logger.Fatal("Error al ejecutar los scripts", ex);
                // Waiting for a key keeps the console open only on error; a successful run exits
                // at once.
                Console.ReadKey();
            }
        }

        private static void RealizarActualizacion(string connectionString, UpdateElement confUpdate)
        {
            // Only files whose bare name parses as an integer count; "7.sql" gives 7, "7a.sql" is
            // ignored. Two files with the same number, e.g. "7.sql" and "07.sql", throw on Add. A
            // relative folder resolves against the executable folder, as in CorrerScript.
            string[] archivos = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), confUpdate.Path));
            var archivosParsed = new Dictionary<int, string>();
            foreach (string path in archivos)
            {
                int value;
                if (Int32.TryParse(Path.GetFileNameWithoutExtension(path), out value))
                {
                    archivosParsed.Add(value, path);
                }
            }
            int versionDb = ObtenerVersion(connectionString, confUpdate.Valor, confUpdate.BaseDatos);
            // The comparison is strictly greater, so the file for the stored version is not rerun:
            // with version 5 and files 3, 6 and 8, 6 runs and then 8.
            var archivosOrdenados = archivosParsed.Where(k => k.Key > versionDb).OrderBy(k => k.Key);
            foreach (var archivo in archivosOrdenados)
            {
                // Nothing here writes the version row, so unless a script changes it, the same
                // files are picked again next run; a failing script stops the later ones.
                CorrerScript(connectionString, archivo.Value, confUpdate.BaseDatos);
                logger.Info("Actualizado a version " + archivo.Key + " correctamente");
            }
        }
    }
}
