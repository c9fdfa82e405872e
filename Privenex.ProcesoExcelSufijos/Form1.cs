/*
 * Windows Forms main window that loads an Excel sheet of articles, matches each row's NCM code
 * against the database, and writes generated suffixes into a catalog. The load button runs a
 * three-stage task chain: import a sheet, then group article numbers by validated NCM and load
 * stored suffix fields, then show the editing form and save. Column and catalog choices made in
 * the second stage go to Settings, and GuardarTodo reads them back from there. The other button
 * reopens the stored field assignments for editing, and loading the form checks for a newer
 * version. Each action shows a modal ProgressDialog while a background task runs, and the task
 * closes it when done.
 */
using Privenex.ControlesPersonalisados;
using Privenex.ProcesoExcelSufijos.DA;
using Privenex.ProcesoExcelSufijos.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Privenex.ProcesoExcelSufijos
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
            Disposed += Form1_Disposed;
            // Replaces the "Proceso Sufijos" title set by InitializeComponent with the name held
            // by Program.
            this.Text = Program.NombreAplicacion;
        }

        private void Form1_Disposed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Nothing happens unless a file is chosen. The chain runs on thread-pool threads, because
        /// every continuation uses TaskScheduler.Default. Meanwhile the UI thread stays blocked in
        /// progressDialog.ShowDialog() until some stage calls Cerrar.
        /// </summary>
        private void btnCargarExcel_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                var progressDialog = new ProgressDialog("Cargando excel...", FormStartPosition.CenterScreen);
                progressDialog.SetIndeterminado(true);
                try
                {
                    // Captured by both continuations: the second stage fills it so the third can
                    // pass the same table to FormIngresarNCM and GuardarTodo, since ProcesarNcms's
                    // result tuple does not carry it.
                    DataTable dt = null;
                    
                    // The second lambda handles errors from the import. Its (false, null) result
                    // makes the next stage return without work, and that stage closes the dialog
                    // here.
                    TaskEx.Run(TryCatchHelpers.TryCatch<(bool, DataTable), Exception>(
                        () => ImportarExcel(openFileDialog1.FileName),
                        ex => {
                            Program.log.Error("Error al procesar excel", ex);
                            MessageBoxConTextbox.Mostrar("Hubo un error al procesar el excel", ex.Message, "Error", MessageBoxIcon.Error);
                            progressDialog.Cerrar();
                            return (false, null);
                        }
                    )).ContinueWith(TryCatchHelpers.TryCatch<(bool, DataTable), (bool, List<NcmModel>, IEnumerable<string>, string), Exception>(
                        t =>
                        {
                            // Item1 is false when the user cancelled sheet selection or the import
                            // failed. The false tuple then flows to the last stage, which only
                            // closes the dialog.
                            if (t.Result.Item1)
                            {
                                dt = t.Result.Item2;
                               return ProcesarNcms(t.Result.Item2, progressDialog);
                            }
                            else
                                return (false, null, null, null);
                        },
                        ex => 
                        {
                            Program.log.Error("Error al procesar excel", ex);
                            MessageBoxConTextbox.Mostrar("Hubo un error al procesar el excel", ex.Message, "Error", MessageBoxIcon.Error);
                            return (false, null, null, null);
                        }
                    ), CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default).ContinueWith(t => {
                        try
                        {
                            // The result tuple holds the model list (Item2), the Excel NCM values
                            // that failed validation (Item3), and the chosen NCM column name
                            // (Item4).
                            if (t.Result.Item1)
                            {
                                var (result, ncms, depurar) = FormIngresarNCM.Mostrar(dt, t.Result.Item2, t.Result.Item3, t.Result.Item4);
                                if (result == DialogResult.OK)
                                {
                                    GuardarTodo(dt, ncms, depurar, progressDialog);
                                }
                            }
                            // Reached whether or not the user confirmed, so the modal wait in the
                            // click handler always ends on this path.
                            progressDialog.Cerrar();
                        }
                        catch (Exception ex)
                        {
                            Program.log.Error("Error al procesar excel", ex);
                            MessageBoxConTextbox.Mostrar("Hubo un error al procesar el excel", ex.Message, "Error", MessageBoxIcon.Error);
                            progressDialog.Cerrar();
                            // The rethrow happens after the dialog is closed, so the UI does not
                            // stay blocked. The error leaves the continuation task faulted.
                            throw;
                        }
                    }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
                    progressDialog.ShowDialog();
                }
                catch (Exception ex)
                {
                    // Only catches errors raised while building the chain or while showing the
                    // dialog. Errors inside the tasks are handled by the stage handlers above.
                    Program.log.Error("Error al procesar excel", ex);
                    MessageBoxConTextbox.Mostrar("Hubo un error al procesar el excel", ex.Message, "Error", MessageBoxIcon.Error);
                    progressDialog.Cerrar();
                }
            }
        }

        /// <summary>
        /// A workbook with exactly one sheet loads at once. Any other count, zero included, opens
        /// the sheet chooser, and cancelling it returns (false, null).
        /// </summary>
        private (bool, DataTable) ImportarExcel(string pathExcel)
        {
            var importador = new ImportadorExcel(pathExcel);
            var nombresHojas = importador.GetNombresHojas();
            if (nombresHojas.Count == 1)
            {
                return (true, importador.GetDataTable(nombresHojas.First()));
            }
            else
            {
                var (result, nombreHoja) = FormSeleccionarHoja.Mostrar(nombresHojas);
                if (result == DialogResult.OK)
                {
                    return (true, importador.GetDataTable(nombreHoja));
                }
                else
                    return (false, null);
            }
        }

        /// <summary>
        /// Runs in two passes over a single database context. The first pass validates each row's
        /// NCM and groups article numbers by the NCM that validation returns. The second pass
        /// builds one NcmModel per resulting NCM.
        /// </summary>
        private (bool, List<NcmModel>, IEnumerable<string>, string) ProcesarNcms(DataTable dataTable, ProgressDialog progressDialog)
        {
            // Returns the catalog, the article-number column and the NCM column. Cancelling aborts
            // the whole load with a false tuple.
            var (result, xlsCatalogo, xlsNroArticulo, xlsColumnaNcm) = FormSeleccionarColumnaNcm.Mostrar(dataTable);
            if (result == DialogResult.OK)
            {
                // Persisted because GuardarTodo reads the same columns and catalog from
                // Settings.Default, not from parameters.
                Settings.Default.Catalogo = xlsCatalogo;
                Settings.Default.ColumnaNroArticulo = xlsNroArticulo;
                Settings.Default.ColumnaNCM = xlsColumnaNcm;
                Settings.Default.Save();
            }
            else
                return (false, null, null, null);

            progressDialog.SetTexto("Validando NCMs");
            progressDialog.SetIndeterminado(false);
            // Progress counts rows, so the bar advances once per row, including rows with invalid
            // or repeated NCMs.
            progressDialog.SetMaximo(dataTable.Rows.Count);
            int avance = 0;
            using (var ctx = new ContextoDb(Program.ConnectionString))
            {
                var sintiaDA = new SintiaDA(ctx, new Log4NetLoggerFactory());
                // Caches Excel NCM to database NCM, so ValidarNcm runs once per distinct Excel
                // value. For example, rows with NCMs A, A, B cause two validation calls.
                var dicNcmExcelANcmSintia = new Dictionary<string, string>();
                var dicNcmSintiaArticulos = new Dictionary<string, List<string>>();
                // Excel NCMs already found invalid, so repeat rows are skipped without another
                // query.
                var ncmsInvalidos = new HashSet<string>();
                foreach (DataRow r in dataTable.Rows)
                {
                    // The cast requires string cells; a DBNull or numeric cell throws, and the
                    // stage's error handler reports it.
                    var ncmExcel = (string)r[xlsColumnaNcm];
                    var nroArticulo = (string)r[xlsNroArticulo];
                    if (!ncmsInvalidos.Contains(ncmExcel))
                    {
                        // A cache hit means the grouping list for that database NCM already
                        // exists, because it was created when the value was first validated.
                        if (dicNcmExcelANcmSintia.TryGetValue(ncmExcel, out string ncmSintia))
                        {
                            dicNcmSintiaArticulos[ncmSintia].Add(nroArticulo);
                        }
                        else if (sintiaDA.ValidarNcm(ncmExcel, out ncmSintia))
                        {
                            dicNcmExcelANcmSintia.Add(ncmExcel, ncmSintia);
                            // Two different Excel values can validate to the same database NCM, so
                            // the list may already exist even though this Excel value is new.
                            if (dicNcmSintiaArticulos.TryGetValue(ncmSintia, out var articulos))
                            {
                                articulos.Add(nroArticulo);
                            }
                            else
                            {
                                dicNcmSintiaArticulos.Add(ncmSintia, new List<string> { nroArticulo });
                            }
                        }
                        else
                        {
                            ncmsInvalidos.Add(ncmExcel);
                        }
                    }

                    //progreso
                    progressDialog.ActualizarProgressBar(++avance);
                }

                // The second pass measures progress in distinct NCMs, not rows, so the maximum is
                // reset to the dictionary size.
                progressDialog.SetTexto("Buscando sufijos...");
                progressDialog.ActualizarProgressBar(0);
                progressDialog.SetMaximo(dicNcmSintiaArticulos.Count);
                var procesoExcelSufijosDA = new ProcesoExcelSufijosDA(ctx);
                var ncms = new List<NcmModel>();
                foreach (var item in dicNcmSintiaArticulos)
                {
                    var ncm = new NcmModel
                    {
                        Ncm = item.Key,
                        Sufijos = sintiaDA.SelectSufijos(item.Key),
                        CamposSufijos = procesoExcelSufijosDA.SelectCampos(item.Key),
                        Modificado = false,
                        Articulos = item.Value
                    };
                    // Flags NCMs with no stored suffix fields, null or empty, so the editing form
                    // can highlight them.
                    ncm.PonerEnRojo = ncm.CamposSufijos == null || !ncm.CamposSufijos.Any();
                    ncms.Add(ncm);

                    //progreso
                    progressDialog.ActualizarProgressBar(ncms.Count);
                }

                // The invalid NCMs and the column name go to FormIngresarNCM along with the
                // models.
                return (true, ncms, ncmsInvalidos, xlsColumnaNcm);
            }
        }

        /// <summary>
        /// First commits the field assignments changed in the editor. Then, for each row, it
        /// decides whether to write suffixes to the catalog directly, skip the row, or queue it for
        /// the user to confirm. When depurar is true, the direct writes are only logged.
        /// </summary>
        private void GuardarTodo(DataTable dataTable, IEnumerable<NcmModel> ncms, bool depurar, ProgressDialog progressDialog)
        {
            progressDialog.SetIndeterminado(true);
            progressDialog.SetTexto("Guardando asignaciones...");
            using (var ctx = new ContextoDb(Program.ConnectionString))
            {
                var procesoExcelSufijosDA = new ProcesoExcelSufijosDA(ctx);
                // Only models flagged Modificado are written, and the changes are committed before
                // articles are processed.
                procesoExcelSufijosDA.InsertCamposSufijos(ncms.Where(n => n.Modificado).SelectMany(n => n.CamposSufijos));
                ctx.GuardarCambios();

                progressDialog.SetTexto("Procesando articulos...");
                progressDialog.SetIndeterminado(false);
                progressDialog.SetMaximo(dataTable.Rows.Count);
                var sintiaDA = new SintiaDA(ctx, new Log4NetLoggerFactory());
                int avance = 0;
                var generadorSufijos = new GeneradorSufijos(ncms);
                var dicNcmsExcelANcmsSintia = new Dictionary<string, string>();
                var ncmsInvalid = new HashSet<string>();
                var articulosPregunta = new List<ArticuloPregunta>();
                foreach (DataRow r in dataTable.Rows)
                {
                    // Column names come from the Settings saved by ProcesarNcms, so a different
                    // column choice there changes what is read here.
                    var ncmExcel = (string)r[Settings.Default.ColumnaNCM];
                    var nroArticulo = (string)r[Settings.Default.ColumnaNroArticulo];
                    //validar si fue validado antes para guardar este articulo
                    string ncmSintia;
                    // Validation is repeated with its own cache and invalid set, rather than
                    // reusing ProcesarNcms's dictionaries. Rows with an invalid NCM are skipped
                    // after advancing progress.
                    if(!dicNcmsExcelANcmsSintia.TryGetValue(ncmExcel, out ncmSintia))
                    {
                        if (ncmsInvalid.Contains(ncmExcel))
                        {
                            if (depurar)
                            {
                                Program.log.Debug($"Articulo {nroArticulo} no se graba porque tiene ncm invalido");
                            }
                            progressDialog.ActualizarProgressBar(++avance);
                            continue;
                        }
                        else if (sintiaDA.ValidarNcm(ncmExcel, out ncmSintia))
                        {
                            dicNcmsExcelANcmsSintia.Add(ncmExcel, ncmSintia);
                        }
                        else
                        {
                            if (depurar)
                            {
                                Program.log.Debug($"Articulo {nroArticulo} no se graba porque tiene ncm invalido");
                            }
                            ncmsInvalid.Add(ncmExcel);
                            progressDialog.ActualizarProgressBar(++avance);
                            continue;
                        }
                    }

                    // A null model is treated as an NCM that has a mapping, and the row is skipped
                    // with only a debug log.
                    var ncm = generadorSufijos.GetNcmModel(ncmSintia);
                    if (ncm != null)
                    {
                        // Skips an unchanged NCM that has suffixes but an empty field list. A null
                        // field list makes `?.Count == 0` false, so such rows are still processed.
                        if (!ncm.Modificado && ncm.Sufijos?.Count > 0 && ncm.CamposSufijos?.Count == 0)
                        {
                            if (depurar)
                            {
                                Program.log.Debug($"Articulo {nroArticulo} no se graba porque no fue modificado, y no tiene ningun sufijo completo");
                            }
                            progressDialog.ActualizarProgressBar(++avance);
                            continue;
                        }

                        var catalogo = Settings.Default.Catalogo;
                        // Builds the suffix string for this row from the model's fields and the
                        // row's cells. The comparison below checks it by string equality against
                        // the catalog value.
                        var sufijos = generadorSufijos.GenerarSufijos(ncmSintia, r);
                        var articuloCatalogo = sintiaDA.SelectArticuloCatalogo(catalogo, nroArticulo);
                        if (articuloCatalogo != null && sintiaDA.ValidarNcm(articuloCatalogo.ncm, out string ncmCatalogo) && sintiaDA.ValidarSufijos(ncmCatalogo, articuloCatalogo.Sufijos))
                        {
                            // An identical NCM and suffix string means nothing to write; any
                            // difference asks the user instead of overwriting valid catalog data.
                            if (ncmSintia == ncmCatalogo && sufijos == articuloCatalogo.Sufijos)
                            {
                                if (depurar)
                                {
                                    Program.log.Debug($"Articulo {nroArticulo} está con el mismo NCM y los mismos sufijos en catalogo. No se graba");
                                }
                            }
                            else
                            {
                                if (depurar)
                                {
                                    Program.log.Debug($"Articulo {nroArticulo} tiene sufijos validos en catalogo. Se preguntara al usuario si desea grabarlo");
                                }
                                // SufijosExcelInvalidos records whether the generated suffixes
                                // fail validation against this NCM's known suffix list, so the
                                // choice form can show it.
                                articulosPregunta.Add(new ArticuloPregunta
                                {
                                    Catalogo = catalogo,
                                    NroArticulo = nroArticulo,
                                    NcmCatalogo = ncmCatalogo,
                                    NcmExcel = ncmSintia,
                                    SufijosCatalogo = articuloCatalogo.Sufijos,
                                    SufijosExcel = sufijos,
                                    SufijosExcelInvalidos = !sintiaDA.ValidarSufijos(ncmSintia, sufijos, ncm.Sufijos)
                                });
                                // The row stays pending here; whether it is written depends on the
                                // user's choice below.
                                continue;
                            }
                        }
                        else
                        {
                            if (depurar)
                            {
                                Program.log.Debug($"Grabando catalogo {catalogo} articulo {nroArticulo} ncm {ncmSintia} sufijos {sufijos}");
                            }
                            else
                            {
                                // A debug run logs the intended write and does not insert.
                                sintiaDA.InsertSufijoEnArticuloCatalogo(catalogo, nroArticulo, ncmSintia, sufijos);
                            }
                        }
                    }
                    else
                    {
                        if (depurar)
                        {
                            Program.log.Debug($"Articulo {nroArticulo} no se graba porque tiene mapeo de ncm");
                        }
                    }

                    //progreso
                    progressDialog.ActualizarProgressBar(++avance);
                }

                if (articulosPregunta.Any())
                {
                    // Cancelling returns at once, skipping the final GuardarCambios and the
                    // success message.
                    if (FormElegirArticulosAGrabar.Mostrar(articulosPregunta) == DialogResult.OK)
                    {
                        foreach (var articuloPregunta in articulosPregunta)
                        {
                            if (articuloPregunta.Grabar)
                            {
                                if (depurar)
                                {
                                    Program.log.Debug($"Grabando catalogo {articuloPregunta.Catalogo} articulo {articuloPregunta.NroArticulo} ncm {articuloPregunta.NcmExcel} sufijos {articuloPregunta.SufijosExcel}");
                                }
                                sintiaDA.InsertSufijoEnArticuloCatalogo(articuloPregunta.Catalogo, articuloPregunta.NroArticulo, articuloPregunta.NcmExcel, articuloPregunta.SufijosExcel);
                            }
                            else
                            {
                                if (depurar)
                                {
                                    Program.log.Debug($"Usuario decidio no grabar articulo {articuloPregunta.NroArticulo}");
                                }
                            }

                            //progreso
                            progressDialog.ActualizarProgressBar(++avance);
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                // Commits the catalog inserts made in both loops.
                ctx.GuardarCambios();
                
                MessageBox.Show("Se han cargado los sufijos exitosamente", "Todo OK", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Rebuilds editable models from every stored suffix field, grouped by NCM, with no Excel
        /// input. The background task shows the editor and closes the progress dialog in finally.
        /// </summary>
        private void btnModificarMapeo_Click(object sender, EventArgs e)
        {
            var progressDialog = new ProgressDialog("Cargando asignaciones...", FormStartPosition.CenterScreen);
            progressDialog.SetIndeterminado(true);
            TaskEx.Run(() => {
                try
                {
                    var ncms = new List<NcmModel>();
                    using (var ctx = new ContextoDb(Program.ConnectionString))
                    {
                        var procesoExcelSufijosDA = new ProcesoExcelSufijosDA(ctx);
                        var sintiaDA = new SintiaDA(ctx, new Log4NetLoggerFactory());
                        foreach (var grp in procesoExcelSufijosDA.SelectCampos().GroupBy(c => c.NCM))
                        {
                            // PonerEnRojo is false because every group has at least one stored
                            // field by construction.
                            var ncm = new NcmModel
                            {
                                Ncm = grp.Key,
                                Sufijos = sintiaDA.SelectSufijos(grp.Key),
                                CamposSufijos = grp.ToList(),
                                Modificado = false,
                                PonerEnRojo = false
                            };
                            ncms.Add(ncm);
                        }
                    }

                    // The overload that takes only the model list is used here, and its result is
                    // not used for any save.
                    FormIngresarNCM.Mostrar(ncms);
                }
                catch (Exception ex)
                {
                    Program.log.Error("Error al cargar mapeos de ncms", ex);
                    // BeginInvoke shows the error on the form's thread, since this code runs on a
                    // worker.
                    BeginInvoke(new Action(() =>
                    {
                        MessageBoxConTextbox.Mostrar(this, "Error al cargar asignaciones de ncms", ex.Message, "Error", MessageBoxIcon.Error);
                    }));
                }
                finally
                {
                    progressDialog.Cerrar();
                }
            });
            progressDialog.ShowDialog();
        }

        /// <summary>
        /// Checks for a newer version while the progress dialog blocks the window. The dialog is
        /// closed in finally, whether or not the check succeeds.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            var progressDialog = new ProgressDialog("Buscando actualizaciones...", FormStartPosition.CenterScreen);
            progressDialog.SetIndeterminado(true);
            TaskEx.Run(() => {
                try
                {
                    var (version, urlActualizacion) = Actualizador.ObtenerUltimaVersion();
                    // Only a strictly greater version prompts; equal or older versions do nothing.
                    if (version > Program.VersionAplicacion)
                    {
                        BeginInvoke(new Action(() =>
                        {
                            if (MessageBox.Show("Esta disponible una nueva version del Proceso Sufijos de Valor. ¿Desea descargarla?", "Actualizacion disponible", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                            {
                                // Opens the update link returned by the check in the system's
                                // default handler.
                                Process.Start(urlActualizacion);
                            }
                        }));
                    }
                }
                catch (Exception ex)
                {

                    Program.log.Error("Error al consultar actualizacion", ex);
                    BeginInvoke(new Action(() => {
                        // A failed check only warns and does not stop the application from
                        // starting.
                        MessageBoxConTextbox.Mostrar("Hubo un error al consultar la actualizacion", ex.Message, "", MessageBoxIcon.Warning);
                    }));
                }
                finally
                {
                    progressDialog.Cerrar();
                }
            });
            progressDialog.ShowDialog();
        }
    }
}
