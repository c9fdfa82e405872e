/*
 * Modal grid where the user marks which of the articles that already have valid suffixes in the
 * catalogue get saved. The grid is bound straight to the caller's list of ArticuloPregunta, so
 * ticking Grabar or No Grabar writes into those objects at once. Mostrar returns only the
 * DialogResult, and the caller reads the choices from its own list. The caller must check that
 * result, because a cancelled dialog leaves the edits in the objects.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Privenex.ProcesoExcelSufijos
{
	public class FormElegirArticulosAGrabar : Form
	{
		/// <summary>
		/// Grid's default row color, captured in the constructor and used to restore rows that are
		/// not flagged.
		/// </summary>
		private Color colorFilaNormal;

		private Label label1;
		private DataGridView dataGridView1;
		private DataGridViewTextBoxColumn ColCatalogo;
		private DataGridViewTextBoxColumn ColNroArticulo;
		private DataGridViewTextBoxColumn ColNcmExcel;
		private DataGridViewTextBoxColumn ColSufijosExcel;
		private DataGridViewTextBoxColumn ColNcmCatalogo;
		private DataGridViewTextBoxColumn ColSufijosCatalogo;
		private DataGridViewCheckBoxColumn ColGrabar;
		private DataGridViewCheckBoxColumn ColNoGrabar;
		private Button btnAceptar;
		private Button btnCancelar;

		private FormElegirArticulosAGrabar(List<ArticuloPregunta> articulos)
		{
			this.InitializeComponent();
			this.colorFilaNormal = this.dataGridView1.DefaultCellStyle.BackColor;
			this.Text = $"Articulos con sufijos en catalogo - {Program.NombreAplicacion}";

			dataGridView1.AutoGenerateColumns = false;
			dataGridView1.DataSource = articulos;
		}

		/// <summary>
		/// Mostrar form
		/// </summary>
		/// <param name="articulos">Articulos que ya tienen sufijos validos en el catalogo. Se marca en cada uno si se graba</param>
		/// <returns></returns>
		public static DialogResult Mostrar(List<ArticuloPregunta> articulos)
		{
			using (FormElegirArticulosAGrabar form = new FormElegirArticulosAGrabar(articulos))
			{
				return form.ShowDialogInvoke();
			}
		}

		private void dataGridView1_CurrentCellDirtyStateChanged(object sender, System.EventArgs e)
		{
			// Grabar el cambio del check en el articulo apenas se hace click
			if (dataGridView1.IsCurrentCellDirty)
			{
				// A check box cell only commits when it loses focus; committing here makes
				// CellValueChanged fire on the click itself.
				dataGridView1.CommitEdit(DataGridViewDataErrorContexts.Commit);
			}
		}

		private void dataGridView1_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			// Grabar y No Grabar son el mismo dato: se repinta la fila para mostrar el otro
			if (e.RowIndex >= 0)
			{
				// Repainting runs RowPrePaint again for the row; header events with index -1 are
				// skipped.
				dataGridView1.InvalidateRow(e.RowIndex);
			}
		}

		private void dataGridView1_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
		{
			// En rojo los articulos cuyos sufijos del excel son invalidos
			var fila = dataGridView1.Rows[e.RowIndex];
			// The style set on the row persists between paints, so each paint sets the color
			// explicitly rather than only painting red.
			fila.DefaultCellStyle.BackColor = ((ArticuloPregunta) fila.DataBoundItem).SufijosExcelInvalidos ? Color.Red : colorFilaNormal;
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.dataGridView1 = new System.Windows.Forms.DataGridView();
			this.ColCatalogo = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColNroArticulo = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColNcmExcel = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColSufijosExcel = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColNcmCatalogo = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColSufijosCatalogo = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColGrabar = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.ColNoGrabar = new System.Windows.Forms.DataGridViewCheckBoxColumn();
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
			this.label1.Text = "Estos articulos ya tienen sufijos validos en el catalogo. Elija cuales grabar. En rojo los que tienen sufijos del excel invalidos";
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
            this.ColCatalogo,
            this.ColNroArticulo,
            this.ColNcmExcel,
            this.ColSufijosExcel,
            this.ColNcmCatalogo,
            this.ColSufijosCatalogo,
            this.ColGrabar,
            this.ColNoGrabar});
			this.dataGridView1.Location = new System.Drawing.Point(16, 30);
			this.dataGridView1.Name = "dataGridView1";
			this.dataGridView1.RowHeadersVisible = false;
			this.dataGridView1.Size = new System.Drawing.Size(860, 480);
			this.dataGridView1.TabIndex = 0;
			this.dataGridView1.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellValueChanged);
			this.dataGridView1.CurrentCellDirtyStateChanged += new System.EventHandler(this.dataGridView1_CurrentCellDirtyStateChanged);
			this.dataGridView1.RowPrePaint += new System.Windows.Forms.DataGridViewRowPrePaintEventHandler(this.dataGridView1_RowPrePaint);
			// 
			// ColCatalogo
			// 
			this.ColCatalogo.DataPropertyName = "Catalogo";
			this.ColCatalogo.FillWeight = 50F;
			this.ColCatalogo.HeaderText = "Catalogo";
			this.ColCatalogo.Name = "ColCatalogo";
			this.ColCatalogo.ReadOnly = true;
			// 
			// ColNroArticulo
			// 
			this.ColNroArticulo.DataPropertyName = "NroArticulo";
			this.ColNroArticulo.HeaderText = "Articulo";
			this.ColNroArticulo.Name = "ColNroArticulo";
			this.ColNroArticulo.ReadOnly = true;
			// 
			// ColNcmExcel
			// 
			this.ColNcmExcel.DataPropertyName = "NcmExcel";
			this.ColNcmExcel.HeaderText = "NCM Excel";
			this.ColNcmExcel.Name = "ColNcmExcel";
			this.ColNcmExcel.ReadOnly = true;
			// 
			// ColSufijosExcel
			// 
			this.ColSufijosExcel.DataPropertyName = "SufijosExcel";
			this.ColSufijosExcel.FillWeight = 150F;
			this.ColSufijosExcel.HeaderText = "Sufijos Excel";
			this.ColSufijosExcel.Name = "ColSufijosExcel";
			this.ColSufijosExcel.ReadOnly = true;
			// 
			// ColNcmCatalogo
			// 
			this.ColNcmCatalogo.DataPropertyName = "NcmCatalogo";
			this.ColNcmCatalogo.HeaderText = "NCM Catalogo";
			this.ColNcmCatalogo.Name = "ColNcmCatalogo";
			this.ColNcmCatalogo.ReadOnly = true;
			// 
			// ColSufijosCatalogo
			// 
			this.ColSufijosCatalogo.DataPropertyName = "SufijosCatalogo";
			this.ColSufijosCatalogo.FillWeight = 150F;
			this.ColSufijosCatalogo.HeaderText = "Sufijos Catalogo";
			this.ColSufijosCatalogo.Name = "ColSufijosCatalogo";
			this.ColSufijosCatalogo.ReadOnly = true;
			// 
			// ColGrabar
			// 
			this.ColGrabar.DataPropertyName = "Grabar";
			this.ColGrabar.FillWeight = 40F;
			this.ColGrabar.HeaderText = "Grabar";
			this.ColGrabar.Name = "ColGrabar";
			// 
			// ColNoGrabar
			// 
			this.ColNoGrabar.DataPropertyName = "NoGrabar";
			this.ColNoGrabar.FillWeight = 40F;
			this.ColNoGrabar.HeaderText = "No Grabar";
			this.ColNoGrabar.Name = "ColNoGrabar";
			// 
			// btnAceptar
			// 
			this.btnAceptar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAceptar.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnAceptar.Location = new System.Drawing.Point(720, 520);
			this.btnAceptar.Name = "btnAceptar";
			this.btnAceptar.Size = new System.Drawing.Size(75, 23);
			this.btnAceptar.TabIndex = 1;
			this.btnAceptar.Text = "Aceptar";
			// 
			// btnCancelar
			// 
			this.btnCancelar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancelar.Location = new System.Drawing.Point(801, 520);
			this.btnCancelar.Name = "btnCancelar";
			this.btnCancelar.Size = new System.Drawing.Size(75, 23);
			this.btnCancelar.TabIndex = 2;
			this.btnCancelar.Text = "Cancelar";
			// 
			// FormElegirArticulosAGrabar
			// 
			this.CancelButton = this.btnCancelar;
			this.ClientSize = new System.Drawing.Size(892, 555);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.dataGridView1);
			this.Controls.Add(this.btnAceptar);
			this.Controls.Add(this.btnCancelar);
			this.MinimizeBox = false;
			this.Name = "FormElegirArticulosAGrabar";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
