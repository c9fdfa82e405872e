/*
 * A modal dialog for choosing a catalog, loaded from the database, and the two columns of a
 * sheet's DataTable that hold the article number and the NCM. Mostrar is the only way in: it loads
 * the catalogs, builds the private form, shows it, and reads the three combos after it closes.
 * Both column combos are filled from the same list of column names. The selections come back
 * alongside the DialogResult even when the user cancels, so callers must check dr before using
 * them.
 */
using Privenex.ProcesoExcelSufijos.DA;
using Privenex.ProcesoExcelSufijos.Properties;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace Privenex.ProcesoExcelSufijos
{
	public class FormSeleccionarColumnaNcm : Form
	{
		private Label label1;
		private Label label2;
		private Label label3;
		private ComboBox comboCatalogo;
		private ComboBox comboNroArticulo;
		private ComboBox comboNcm;
		private Button btnAceptar;
		private Button btnCancelar;

		private FormSeleccionarColumnaNcm(DataTable dt, List<CatalogoSintia> catalogos)
		{
			this.InitializeComponent();
			this.Text = $"Seleccionar columnas - {Program.NombreAplicacion}";

			// The combo displays each item's IdYDescripcion, but SelectedItem stays the
			// CatalogoSintia object, which Mostrar casts back to read idcatalogo.
			this.comboCatalogo.DisplayMember = nameof(CatalogoSintia.IdYDescripcion);
			this.comboCatalogo.Items.AddRange(catalogos.ToArray());

			var columnas = dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
			this.comboNroArticulo.Items.AddRange(columnas);
			this.comboNcm.Items.AddRange(columnas);

			// Se empieza por lo elegido la ultima vez
			this.comboCatalogo.SelectedIndex = catalogos.Count == 0 ? -1 : System.Math.Max(0, catalogos.FindIndex(c => c.idcatalogo == Settings.Default.Catalogo));
			// The -1 branch avoids setting index 0 on an empty combo, which throws. Otherwise a
			// missing saved name falls back to the first entry. For example, with columns [Codigo,
			// NCM], a saved "NCM" selects 1, and a saved "X" gives IndexOf -1, which Math.Max
			// turns into 0.
			this.comboNroArticulo.SelectedIndex = columnas.Length == 0 ? -1 : System.Math.Max(0, System.Array.IndexOf(columnas, Settings.Default.ColumnaNroArticulo));
			this.comboNcm.SelectedIndex = columnas.Length == 0 ? -1 : System.Math.Max(0, System.Array.IndexOf(columnas, Settings.Default.ColumnaNCM));
		}

		/// <summary>
		/// Mostrar form
		/// </summary>
		/// <param name="dt">Hoja del excel</param>
		/// <returns>El catalogo, la columna del nro de articulo y la columna del NCM</returns>
		public static (DialogResult dr, string catalogo, string columnaNroArticulo, string columnaNcm) Mostrar(DataTable dt)
		{
			List<CatalogoSintia> catalogos;
			// The database context is disposed once the catalogs are read, so no connection stays
			// open while the dialog waits.
			using (var ctx = new ContextoDb(Program.ConnectionString))
			{
				catalogos = new SintiaDA(ctx, new Log4NetLoggerFactory()).SelectCatalogos();
			}

			using (FormSeleccionarColumnaNcm form = new FormSeleccionarColumnaNcm(dt, catalogos))
			{
				var dr = form.ShowDialogInvoke();
				// The combos are read inside the using block, before the form is disposed. An
				// empty combo yields a null SelectedItem, which comes back as a null catalog or
				// column.
				return (dr, ((CatalogoSintia)form.comboCatalogo.SelectedItem)?.idcatalogo, (string)form.comboNroArticulo.SelectedItem, (string)form.comboNcm.SelectedItem);
			}
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.comboCatalogo = new System.Windows.Forms.ComboBox();
			this.comboNroArticulo = new System.Windows.Forms.ComboBox();
			this.comboNcm = new System.Windows.Forms.ComboBox();
			this.btnAceptar = new System.Windows.Forms.Button();
			this.btnCancelar = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Text = "Catalogo";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 45);
			this.label2.Name = "label2";
			this.label2.Text = "Columna Nro. Articulo";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 75);
			this.label3.Name = "label3";
			this.label3.Text = "Columna NCM";
			// 
			// comboCatalogo
			// 
			this.comboCatalogo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboCatalogo.Location = new System.Drawing.Point(140, 12);
			this.comboCatalogo.Name = "comboCatalogo";
			this.comboCatalogo.Size = new System.Drawing.Size(250, 21);
			this.comboCatalogo.TabIndex = 0;
			// 
			// comboNroArticulo
			// 
			this.comboNroArticulo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboNroArticulo.Location = new System.Drawing.Point(140, 42);
			this.comboNroArticulo.Name = "comboNroArticulo";
			this.comboNroArticulo.Size = new System.Drawing.Size(250, 21);
			this.comboNroArticulo.TabIndex = 1;
			// 
			// comboNcm
			// 
			this.comboNcm.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboNcm.Location = new System.Drawing.Point(140, 72);
			this.comboNcm.Name = "comboNcm";
			this.comboNcm.Size = new System.Drawing.Size(250, 21);
			this.comboNcm.TabIndex = 2;
			// 
			// btnAceptar
			// 
			this.btnAceptar.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnAceptar.Location = new System.Drawing.Point(234, 110);
			this.btnAceptar.Name = "btnAceptar";
			this.btnAceptar.Size = new System.Drawing.Size(75, 23);
			this.btnAceptar.TabIndex = 3;
			this.btnAceptar.Text = "Aceptar";
			// 
			// btnCancelar
			// 
			this.btnCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancelar.Location = new System.Drawing.Point(315, 110);
			this.btnCancelar.Name = "btnCancelar";
			this.btnCancelar.Size = new System.Drawing.Size(75, 23);
			this.btnCancelar.TabIndex = 4;
			this.btnCancelar.Text = "Cancelar";
			// 
			// FormSeleccionarColumnaNcm
			// 
			this.AcceptButton = this.btnAceptar;
			this.CancelButton = this.btnCancelar;
			this.ClientSize = new System.Drawing.Size(405, 145);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.comboCatalogo);
			this.Controls.Add(this.comboNroArticulo);
			this.Controls.Add(this.comboNcm);
			this.Controls.Add(this.btnAceptar);
			this.Controls.Add(this.btnCancelar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormSeleccionarColumnaNcm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
