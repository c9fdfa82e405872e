/*
 * Modal list of NCMs and their articles in which each NCM's suffix assignments are edited, used in
 * two modes. With an Excel sheet, Mostrar shows the invalid values of the NCM column and a debug
 * option, and returns the edited list for the caller to save. Without a sheet, the Aceptar handler
 * saves the modified assignments to the database itself. Double-click or Enter opens
 * FormCamposSufijos for the selected NCM and its result replaces the row. ModificarMasivo copies
 * one assignment to every other NCM with the same suffix.
 */
using Privenex.ControlesPersonalisados;
using Privenex.ProcesoExcelSufijos.DA;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Privenex.ProcesoExcelSufijos
{
	public class FormIngresarNCM : Form
	{
		private Color colorFilaNormal;

		/// <summary>
		/// Wraps the list passed to the constructor rather than copying it, so replaced rows and
		/// ModificarMasivo edits also reach the caller's list.
		/// </summary>
		private readonly BindingList<NcmModel> bindingList;

		/// <summary>
		/// Hoja del excel. Es null en "Modificar Asignaciones", donde no hay excel
		/// </summary>
		public DataTable DataTable { get; }

		private Label label1;
		private DataGridView dataGridView1;
		private DataGridViewTextBoxColumn ColNcm;
		private DataGridViewTextBoxColumn ColArticulos;
		private Label labelInvalidos;
		private ListBox listInvalidos;
		private CheckBox checkDepurar;
		private Button btnAceptar;
		private Button btnCancelar;

		private FormIngresarNCM(DataTable dt, List<NcmModel> ncms, IEnumerable<string> ncmsInvalidos, string columnaNcm)
		{
			this.InitializeComponent();
			this.colorFilaNormal = this.dataGridView1.DefaultCellStyle.BackColor;
			this.Text = $"NCMs - {Program.NombreAplicacion}";

			this.DataTable = dt;
			if (dt == null)
			{
				// Sin excel no hay NCMs invalidos ni depuración
				this.labelInvalidos.Visible = false;
				this.listInvalidos.Visible = false;
				this.checkDepurar.Visible = false;
			}
			else
			{
				this.labelInvalidos.Text = $"NCMs invalidos de la columna {columnaNcm}";
				// Only read when a sheet is given; the no-sheet overload passes null for it.
				this.listInvalidos.Items.AddRange(ncmsInvalidos.ToArray());
			}

			bindingList = new BindingList<NcmModel>(ncms);
			dataGridView1.AutoGenerateColumns = false;
			dataGridView1.DataSource = bindingList;
		}

		/// <summary>
		/// Mostrar form con los NCMs del excel
		/// </summary>
		/// <param name="dt">Hoja del excel</param>
		/// <param name="ncms">NCMs validos con sus articulos</param>
		/// <param name="ncmsInvalidos">Valores invalidos de la columna del NCM</param>
		/// <param name="columnaNcm">Columna del NCM</param>
		/// <returns>Los NCMs, con las asignaciones modificadas, y si solo se debe depurar</returns>
		public static (DialogResult dr, List<NcmModel> ncms, bool depurar) Mostrar(DataTable dt, List<NcmModel> ncms, IEnumerable<string> ncmsInvalidos, string columnaNcm)
		{
			using (FormIngresarNCM form = new FormIngresarNCM(dt, ncms, ncmsInvalidos, columnaNcm))
			{
				var dr = form.ShowDialogInvoke();
				// The list is returned whatever the result, so the caller must check dr; on cancel
				// it still holds any edits already made.
				return (dr, form.bindingList.ToList(), form.checkDepurar.Checked);
			}
		}

		/// <summary>
		/// Mostrar form con las asignaciones guardadas. Al aceptar se graban las modificadas
		/// </summary>
		/// <param name="ncms">NCMs con sus asignaciones</param>
		public static DialogResult Mostrar(List<NcmModel> ncms)
		{
			using (FormIngresarNCM form = new FormIngresarNCM(null, ncms, null, null))
			{
				return form.ShowDialogInvoke();
			}
		}

		/// <summary>
		/// Aplica la asignación a los otros NCMs de la lista que tienen el mismo sufijo
		/// </summary>
		public void ModificarMasivo(CampoSufijo campo)
		{
			// The ?. == true test skips NCMs whose Sufijos is null. Example: editing suffix XY on
			// NCM A updates NCM B if B has XY, and skips both A itself and any NCM without XY.
			foreach (var ncm in bindingList.Where(n => n.Ncm != campo.NCM && n.Sufijos?.Any(s => s.SUFIJO == campo.Sufijo) == true))
			{
				// The lists are copied so each NCM owns its own, and a later edit of one doesn't
				// change the others.
				var nuevoCampo = new CampoSufijo
				{
					NCM = ncm.Ncm,
					Sufijo = campo.Sufijo,
					Descripcion = campo.Descripcion,
					Columna = campo.Columna,
					PorDefecto = campo.PorDefecto,
					EsComposicion = campo.EsComposicion,
					MatcheoValoresVerdaderos = campo.MatcheoValoresVerdaderos,
					ValoresVerdaderos = campo.ValoresVerdaderos?.ToList(),
					AliasComposicion = campo.AliasComposicion?.ToList()
				};
				ncm.CamposSufijos = ncm.CamposSufijos ?? new List<CampoSufijo>();
				// Removing any existing assignment for this suffix before adding keeps a single
				// entry per suffix.
				ncm.CamposSufijos.RemoveAll(c => c.Sufijo == campo.Sufijo);
				ncm.CamposSufijos.Add(nuevoCampo);
				// The no-sheet Aceptar uses this flag to pick which assignments to save.
				ncm.Modificado = true;
			}
			// Repaints so RowPrePaint recolors the NCMs whose validity changed.
			dataGridView1.Invalidate();
		}

		private void dataGridView1_DoubleClick(object sender, EventArgs e)
		{
			// The grid is full-row, single-selection and read-only, so the first selected row is
			// the chosen NCM.
			if (dataGridView1.SelectedRows.Count > 0)
			{
				var ncm = (NcmModel) dataGridView1.SelectedRows[0].DataBoundItem;
				try
				{
					var r = FormCamposSufijos.Mostrar(this, ncm);
					if (r.dr == DialogResult.OK)
					{
						// Setting an item of the BindingList raises a change notification, so the
						// grid shows the new NCM without a rebind.
						bindingList[bindingList.IndexOf(ncm)] = r.nuevoNcm;
					}
				}
				catch (ArgumentException ex)
				{
					// El NCM no tiene sufijos
					MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}

		private void dataGridView1_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				// Enter abre lo mismo que el doble click
				e.Handled = true;
				// Marking the key handled keeps the grid from moving the selection down a row, so
				// this opens the row that was selected.
				this.dataGridView1_DoubleClick(sender, e);
			}
		}

		private void dataGridView1_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
		{
			// En rojo los NCMs sin asignación o con asignación invalida
			var fila = dataGridView1.Rows[e.RowIndex];
			var ncm = (NcmModel) fila.DataBoundItem;
			fila.DefaultCellStyle.BackColor = ncm.PonerEnRojo || !ncm.Valido() ? Color.Red : colorFilaNormal;
		}

		private void dataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			if (e.Value is List<string> articulos)
			{
				// Example: an Articulos list of 1001 and 1002 displays as "1001, 1002"; other
				// values keep default formatting.
				e.Value = String.Join(", ", articulos);
				e.FormattingApplied = true;
			}
		}

		private void btnAceptar_Click(object sender, EventArgs e)
		{
			// Sin excel nadie graba después, así que las asignaciones modificadas se graban acá
			if (DataTable == null)
			{
				try
				{
					using (var ctx = new ContextoDb(Program.ConnectionString))
					{
						var procesoExcelSufijosDA = new ProcesoExcelSufijosDA(ctx);
						// Only NCMs flagged Modificado are saved, with all of their assignments;
						// GuardarCambios then commits them.
						procesoExcelSufijosDA.InsertCamposSufijos(bindingList.Where(n => n.Modificado).SelectMany(n => n.CamposSufijos));
						ctx.GuardarCambios();
					}
				}
				catch (Exception ex)
				{
					Program.log.Error("Error al guardar asignaciones", ex);
					MessageBoxConTextbox.Mostrar(this, "Error al guardar asignaciones", ex.Message, "Error", MessageBoxIcon.Error);
					// Returning without setting DialogResult keeps the dialog open, so the user
					// can retry or cancel.
					return;
				}
			}
			// Aceptar has no DialogResult of its own in the designer, so closing with OK happens
			// only here.
			DialogResult = DialogResult.OK;
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.dataGridView1 = new System.Windows.Forms.DataGridView();
			this.ColNcm = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColArticulos = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.labelInvalidos = new System.Windows.Forms.Label();
			this.listInvalidos = new System.Windows.Forms.ListBox();
			this.checkDepurar = new System.Windows.Forms.CheckBox();
			this.btnAceptar = new System.Windows.Forms.Button();
			this.btnCancelar = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(13, 9);
			this.label1.Name = "label1";
			this.label1.Text = "Doble click o ENTER para asignar los sufijos de un NCM. En rojo los NCMs sin asignación completa";
			// 
			// dataGridView1
			// 
			this.dataGridView1.AllowUserToAddRows = false;
			this.dataGridView1.AllowUserToDeleteRows = false;
			this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColNcm,
            this.ColArticulos});
			this.dataGridView1.Location = new System.Drawing.Point(16, 30);
			this.dataGridView1.MultiSelect = false;
			this.dataGridView1.Name = "dataGridView1";
			this.dataGridView1.ReadOnly = true;
			this.dataGridView1.RowHeadersVisible = false;
			this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dataGridView1.Size = new System.Drawing.Size(480, 480);
			this.dataGridView1.TabIndex = 0;
			this.dataGridView1.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dataGridView1_CellFormatting);
			this.dataGridView1.RowPrePaint += new System.Windows.Forms.DataGridViewRowPrePaintEventHandler(this.dataGridView1_RowPrePaint);
			this.dataGridView1.DoubleClick += new System.EventHandler(this.dataGridView1_DoubleClick);
			this.dataGridView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGridView1_KeyDown);
			// 
			// ColNcm
			// 
			this.ColNcm.DataPropertyName = "Ncm";
			this.ColNcm.FillWeight = 30F;
			this.ColNcm.HeaderText = "NCM";
			this.ColNcm.Name = "ColNcm";
			// 
			// ColArticulos
			// 
			this.ColArticulos.DataPropertyName = "Articulos";
			this.ColArticulos.FillWeight = 70F;
			this.ColArticulos.HeaderText = "Articulos";
			this.ColArticulos.Name = "ColArticulos";
			// 
			// labelInvalidos
			// 
			this.labelInvalidos.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.labelInvalidos.AutoSize = true;
			this.labelInvalidos.Location = new System.Drawing.Point(510, 30);
			this.labelInvalidos.Name = "labelInvalidos";
			// 
			// listInvalidos
			// 
			this.listInvalidos.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.listInvalidos.Location = new System.Drawing.Point(513, 50);
			this.listInvalidos.Name = "listInvalidos";
			this.listInvalidos.Size = new System.Drawing.Size(200, 460);
			this.listInvalidos.TabIndex = 1;
			// 
			// checkDepurar
			// 
			this.checkDepurar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.checkDepurar.AutoSize = true;
			this.checkDepurar.Location = new System.Drawing.Point(16, 524);
			this.checkDepurar.Name = "checkDepurar";
			this.checkDepurar.TabIndex = 2;
			this.checkDepurar.Text = "Depurar (registrar en el log en lugar de grabar directamente en el catalogo)";
			// 
			// btnAceptar
			// 
			this.btnAceptar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAceptar.Location = new System.Drawing.Point(557, 520);
			this.btnAceptar.Name = "btnAceptar";
			this.btnAceptar.Size = new System.Drawing.Size(75, 23);
			this.btnAceptar.TabIndex = 3;
			this.btnAceptar.Text = "Aceptar";
			this.btnAceptar.Click += new System.EventHandler(this.btnAceptar_Click);
			// 
			// btnCancelar
			// 
			this.btnCancelar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancelar.Location = new System.Drawing.Point(638, 520);
			this.btnCancelar.Name = "btnCancelar";
			this.btnCancelar.Size = new System.Drawing.Size(75, 23);
			this.btnCancelar.TabIndex = 4;
			this.btnCancelar.Text = "Cancelar";
			// 
			// FormIngresarNCM
			// 
			this.CancelButton = this.btnCancelar;
			this.ClientSize = new System.Drawing.Size(728, 555);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.dataGridView1);
			this.Controls.Add(this.labelInvalidos);
			this.Controls.Add(this.listInvalidos);
			this.Controls.Add(this.checkDepurar);
			this.Controls.Add(this.btnAceptar);
			this.Controls.Add(this.btnCancelar);
			this.MinimizeBox = false;
			this.Name = "FormIngresarNCM";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
