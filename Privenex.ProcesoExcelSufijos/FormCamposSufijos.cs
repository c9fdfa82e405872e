/*
 * Dialog for assigning spreadsheet columns and rules to each suffix of one NCM. The static Mostrar
 * builds the form, which holds one CampoSufijo per suffix in bindingList, reusing stored
 * assignments and creating blank ones for the rest. Rows are edited only through
 * FormEditarCampoSufijo (double-click or Enter) or cleared with Delete, and both can rewrite whole
 * groups of four-character suffixes that share their first two characters. ValidarCampo is the one
 * rule set behind the row colouring, the warning on Ingresar and the filter on the returned model.
 * An Excel export of the suffix list is also offered.
 */
using Privenex.ControlesPersonalisados;
using Privenex.LibReporteExcel4;
using Privenex.ProcesoExcelSufijos.DA;
using Privenex.Util.Ale;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Privenex.ProcesoExcelSufijos
{
	public class FormCamposSufijos : Form
	{
		/// <summary>
		/// Grid background captured right after InitializeComponent, so RowPrePaint can give valid
		/// rows back the grid's own colour instead of a fixed one.
		/// </summary>
		private Color colorFilaNormal;

		/// <summary>
		/// Rows shown in the grid and the source of the returned assignments; edits go through it
		/// so the grid refreshes.
		/// </summary>
		private readonly BindingList<CampoSufijo> bindingList;

		private readonly FormIngresarNCM formPadre;
		private readonly NcmModel ncmModel;

		private System.ComponentModel.IContainer components;
		private Label labelNcm;
		private DataGridView dataGridView1;
		private Button btnCancelar;
		private Button btnIngresar;
		private Label label1;
		private DataGridViewTextBoxColumn ColSufijo;
		private DataGridViewTextBoxColumn ColDescripcion;
		private DataGridViewTextBoxColumn ColColumna;
		private DataGridViewTextBoxColumn ColValoresVerdaderos;
		private DataGridViewTextBoxColumn ColPorDefecto;
		private DataGridViewTextBoxColumn ColEsComposicion;
		private DataGridViewTextBoxColumn ColAliasComposicion;
		private Button btnExportarSufijosAExcel;
		private SaveFileDialog saveFileDialog1;

		private FormCamposSufijos(FormIngresarNCM formPadre, NcmModel ncmModel)
		{
			this.InitializeComponent();
			this.colorFilaNormal = this.dataGridView1.DefaultCellStyle.BackColor;

			this.formPadre = formPadre;
			this.ncmModel = ncmModel;
			this.Text = $"Asignación de sufijos del ncm {ncmModel.Ncm} - {Program.NombreAplicacion}";

			this.labelNcm.Text = $"NCM {ncmModel.Ncm}";
			// Crear lista de campos sufijos
			bindingList = new BindingList<CampoSufijo>();
			// One row per suffix, in suffix order. A stored assignment is reused as the same
			// object with its description refreshed from the suffix detail; a suffix without one
			// gets a blank CampoSufijo.
			foreach (var sufijo in ncmModel.Sufijos.OrderBy(s => s.SUFIJO))
			{
				var campo = ncmModel.CamposSufijos?.FirstOrDefault(c => c.Sufijo == sufijo.SUFIJO);
				if (campo == null)
				{
					// Create campo sufijo with default values
					bindingList.Add(new CampoSufijo
					{
						NCM = ncmModel.Ncm,
						Sufijo = sufijo.SUFIJO,
						Descripcion = sufijo.DETALLE
					});
				}
				else
				{
					// Asignar descripción y agregar el campo al binding list
					campo.Descripcion = sufijo.DETALLE;
					bindingList.Add(campo);
				}
			}

			// No generar las columnas automaticamente
			dataGridView1.AutoGenerateColumns = false;
			dataGridView1.DataSource = bindingList;
			dataGridView1.Columns[0].Width = 50;
		}

		protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
		{
			// Delete clears the selected row's assignment but keeps its suffix and description;
			// the key is still passed to the base handler afterwards.
			if (keyData == Keys.Delete)
			{
				if (dataGridView1.SelectedRows.Count > 0)
				{
					var campo = (CampoSufijo) dataGridView1.SelectedRows[0].DataBoundItem;
					if (campo.EsComposicion)
					{
						// Deleting any suffix of a composition resets every suffix sharing its
						// first two characters, so no group is left partly composed. The list is
						// copied with ToList because Replace changes bindingList while it is being
						// walked. Each reset row keeps its own Descripcion.
						foreach (var c in bindingList.Where(c => c.Sufijo.Substring(0, 2) == campo.Sufijo.Substring(0, 2)).ToList())
						{
							var nuevoCampo = new CampoSufijo
							{
								NCM = campo.NCM,
								Sufijo = c.Sufijo,
								EsComposicion = false,
								PorDefecto = false,
								Columna = null,
								Descripcion = c.Descripcion,
								ValoresVerdaderos = null,
								AliasComposicion = null,
								MatcheoValoresVerdaderos = null
							};
							bindingList.Replace(c, nuevoCampo);
						}
					}
					else
					{
						// A row that is not part of a composition is reset alone, leaving the rest
						// of its group untouched.
						var nuevoCampo = new CampoSufijo
						{
							NCM = campo.NCM,
							Sufijo = campo.Sufijo,
							PorDefecto = false,
							EsComposicion = false,
							Columna = null,
							Descripcion = campo.Descripcion,
							ValoresVerdaderos = null,
							AliasComposicion = null,
							MatcheoValoresVerdaderos = null
						};
						bindingList.Replace(campo, nuevoCampo);
					}
				}
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// Mostrar form
		/// </summary>
		/// <param name="formPadre">Form padre</param>
		/// <param name="ncm">NCM a mostrar</param>
		/// <returns></returns>
		public static (DialogResult dr, NcmModel nuevoNcm) Mostrar(FormIngresarNCM formPadre, NcmModel ncm)
		{
			// Null or empty Sufijos are rejected, since the grid would have no rows to edit.
			if (ncm.Sufijos?.Any() != true)
			{
				throw new ArgumentException("El ncm debe tener sufijos");
			}

			using (FormCamposSufijos form = new FormCamposSufijos(formPadre, ncm))
			{
				var dr = form.ShowDialogInvoke();
				if (dr == DialogResult.OK)
				{
					// On OK a new model is returned with only the assignments ValidarCampo
					// accepts, so rows kept despite the warning are dropped; any other result
					// returns null.
					return (dr, new NcmModel
					{
						Ncm = ncm.Ncm,
						Sufijos = ncm.Sufijos,
						CamposSufijos = form.bindingList.Where(c => form.ValidarCampo(c)).ToList(),
						PonerEnRojo = false,
						Modificado = true,
						Articulos=ncm.Articulos
					});
				}
				else
				{
					return (dr, null);
				}
			}
		}

		/// <summary>
		/// Two-character suffixes are valid only with a column. Four-character suffixes are judged
		/// as a group sharing their first two characters, so every member gets the same result: a
		/// default member makes the group valid; otherwise a plain member that ends in 00 or has a
		/// column but no true values invalidates it; and composition must cover all members or
		/// none. Other lengths pass.
		/// </summary>
		private bool ValidarCampo(CampoSufijo campo)
		{
			if (campo.Sufijo.Length == 2)
			{
				return !String.IsNullOrWhiteSpace(campo.Columna);
			}
			else if (campo.Sufijo.Length == 4)
			{
				var campos = bindingList.Where(c => c.Sufijo.Length == 4 && c.Sufijo.Substring(0, 2) == campo.Sufijo.Substring(0, 2));
				if (campos.Any(c => c.PorDefecto))
				{
					return true;
				}
				else if (campos.Any(c => (c.Sufijo.EndsWith("00") || !String.IsNullOrWhiteSpace(c.Columna)) && !c.EsComposicion && c.ValoresVerdaderos?.Any() != true))
				{
					return false;
				}
				else if (campos.Any(c => c.EsComposicion))
				{
					if (campos.All(c => c.EsComposicion))
					{
						// Ok
					}
					else
					{
						return false;
					}
				}
			}

			return true;
		}

		private void btnIngresar_Click(object sender, EventArgs e)
		{
			// Lazy query, enumerated twice (by Any and by Join), so ValidarCampo runs again for
			// each pass.
			var sufijosInvalidos = bindingList.Where(c => !ValidarCampo(c)).OrderBy(c => c.Sufijo).Select(c => c.Sufijo);
			if (sufijosInvalidos.Any())
			{
				var sufijosInvalidosString = String.Join(",", sufijosInvalidos);
				// Setting DialogResult closes the modal form; answering No leaves it open for more
				// edits.
				if (MessageBox.Show($"Los siguientes sufijos están invalidos: {sufijosInvalidosString} \r\n ¿Está seguro que desea guardar los cambios?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
				{
					DialogResult = DialogResult.OK;
				}
			}
			else
			{
				DialogResult = DialogResult.OK;
			}
		}

		private void dataGridView1_DoubleClick(object sender, EventArgs e)
		{
			if (dataGridView1.SelectedRows.Count > 0)
			{
				var campo = (CampoSufijo) dataGridView1.SelectedRows[0].DataBoundItem;
				// The editor receives the parent's DataTable and returns the dialog result, the
				// edited copy and a flag for bulk changes.
				var r = FormEditarCampoSufijo.Mostrar(this.formPadre.DataTable, campo);

				if (r.dr == System.Windows.Forms.DialogResult.OK)
				{
					if (r.ModificarMasivo)
					{
						// The bulk change is handed to the parent before the local group is
						// updated.
						this.formPadre.ModificarMasivo(r.nuevoCampo);
					}

					// The branches keep each four-character group consistent with ValidarCampo: a
					// default clears default and composition on siblings, composition spreads to
					// every sibling, and a plain edit removes composition from siblings. ToList
					// snapshots the group because Replace alters bindingList.
					if (r.nuevoCampo.PorDefecto)
					{
						// Hay uno que se setea por defecto. Ese será el aplicado.
						foreach (var c in bindingList.Where(c => c.Sufijo.Length == 4 && c.Sufijo.Substring(0, 2) == r.nuevoCampo.Sufijo.Substring(0, 2)).ToList())
						{
							if (c == campo)
							{
								bindingList.Replace(campo, r.nuevoCampo);
							}
							else
							{
								c.PorDefecto = false;
								c.EsComposicion = false;
							}
						}
					}
					else if (r.nuevoCampo.EsComposicion)
					{
						// La columna se aplica por defecto a todos los sufijos, ignorando el suffijo 
						foreach (var c in bindingList.Where(c => c.Sufijo.Length == 4 && c.Sufijo.Substring(0, 2) == r.nuevoCampo.Sufijo.Substring(0, 2)).ToList())
						{
							if (c == campo)
							{
								bindingList.Replace(campo, r.nuevoCampo);
							}
							else
							{
								// Siblings are changed in place: they take the same column and
								// lose their own true values and default flag, so the whole group
								// is composed.
								c.Columna = r.nuevoCampo.Columna;
								c.EsComposicion = true;
								c.ValoresVerdaderos = null;
								c.MatcheoValoresVerdaderos = null;
								c.PorDefecto = false;
							}
						}
					}
					else
					{
						// Two-character suffixes have no group, so only the edited row is
						// replaced.
						if (r.nuevoCampo.Sufijo.Length == 2)
						{
							bindingList.Replace(campo, r.nuevoCampo);
						}
						else
						{
							foreach (var c in bindingList.Where(c => c.Sufijo.Length == 4 && c.Sufijo.Substring(0, 2) == r.nuevoCampo.Sufijo.Substring(0, 2)).ToList())
							{
								if (c == campo)
								{
									bindingList.Replace(campo, r.nuevoCampo);
								}
								else
								{
									c.EsComposicion = false;
								}
							}
						}
					}
				}
			}
		}

		private void dataGridView1_RowPrePaint(object sender, System.Windows.Forms.DataGridViewRowPrePaintEventArgs e)
		{
			// Las filas con asignación invalida se pintan de rojo
			var fila = dataGridView1.Rows[e.RowIndex];
			// Validity is recomputed on every paint, so a group edit recolours all of its rows as
			// they repaint.
			fila.DefaultCellStyle.BackColor = ValidarCampo((CampoSufijo) fila.DataBoundItem) ? colorFilaNormal : Color.Red;
		}

		private void dataGridView1_CellFormatting(object sender, System.Windows.Forms.DataGridViewCellFormattingEventArgs e)
		{
			// Boolean cells such as PorDefecto and EsComposicion show Sí or No; FormattingApplied
			// stops further default formatting.
			if (e.Value is bool valor)
			{
				e.Value = valor ? "Sí" : "No";
				e.FormattingApplied = true;
			}
		}

		private void dataGridView1_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				// Enter opens the same editor as double-click for the selected row.
				this.dataGridView1_DoubleClick(sender, e);
			}
		}

		private void btnExportarSufijosAExcel_Click(object sender, EventArgs e)
		{
			this.saveFileDialog1.FileName = $"{this.ncmModel.Ncm}.xls";

			if (this.saveFileDialog1.ShowDialog() == DialogResult.OK)
			{
				try
				{
					// Only an exact lowercase .xlsx extension selects Xlsx; anything else,
					// including .XLSX, produces Xls.
					FormatoExcel formatoExcel = Path.GetExtension(this.saveFileDialog1.FileName) == ".xlsx" ? FormatoExcel.Xlsx : FormatoExcel.Xls;
					LibroReporteExcel libroReporte = new LibroReporteExcel(formatoExcel);
					// The export lists the NCM's suffix codes and details in suffix order, not the
					// column assignments.
					var reporte = libroReporte.AgregarReporte(this.ncmModel.Sufijos.OrderBy(s => s.SUFIJO).ToList(), "Hoja 1", $"Sufijos de posición {this.ncmModel.Ncm}", true);
					reporte.AgregarColumna("Codigo", "SUFIJO");
					reporte.AgregarColumna("Descripción", "DETALLE");

					libroReporte.GenerarExcel(this.saveFileDialog1.FileName);
					// The written file is opened with its associated program.
					Process.Start(this.saveFileDialog1.FileName);
				}
				catch (System.Exception ex)
				{
					// Any failure while building, saving or opening is logged and shown to the
					// user; the form stays open.
					Program.log.Error("Error al generar Excel con sufijos de NCM", ex);
					MessageBoxConTextbox.Mostrar("Error al generar Excel con sufijos de NCM", ex.Message, "Error", MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCamposSufijos));
			this.labelNcm = new System.Windows.Forms.Label();
			this.dataGridView1 = new System.Windows.Forms.DataGridView();
			this.ColSufijo = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColDescripcion = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColColumna = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColValoresVerdaderos = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColPorDefecto = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColEsComposicion = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColAliasComposicion = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.btnCancelar = new System.Windows.Forms.Button();
			this.btnIngresar = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.btnExportarSufijosAExcel = new System.Windows.Forms.Button();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
			this.SuspendLayout();
			// 
			// labelNcm
			// 
			this.labelNcm.AutoSize = true;
			this.labelNcm.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelNcm.Location = new System.Drawing.Point(13, 13);
			this.labelNcm.Name = "labelNcm";
			this.labelNcm.Size = new System.Drawing.Size(51, 16);
			this.labelNcm.TabIndex = 0;
			this.labelNcm.Text = "label1";
			// 
			// dataGridView1
			// 
			this.dataGridView1.AllowUserToAddRows = false;
			this.dataGridView1.AllowUserToDeleteRows = false;
			this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColSufijo,
            this.ColDescripcion,
            this.ColColumna,
            this.ColValoresVerdaderos,
            this.ColPorDefecto,
            this.ColEsComposicion,
            this.ColAliasComposicion});
			this.dataGridView1.Location = new System.Drawing.Point(16, 33);
			this.dataGridView1.Name = "dataGridView1";
			this.dataGridView1.ReadOnly = true;
			this.dataGridView1.RowHeadersVisible = false;
			this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dataGridView1.Size = new System.Drawing.Size(660, 503);
			this.dataGridView1.TabIndex = 1;
			this.dataGridView1.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dataGridView1_CellFormatting);
			this.dataGridView1.RowPrePaint += new System.Windows.Forms.DataGridViewRowPrePaintEventHandler(this.dataGridView1_RowPrePaint);
			this.dataGridView1.DoubleClick += new System.EventHandler(this.dataGridView1_DoubleClick);
			this.dataGridView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGridView1_KeyDown);
			// 
			// ColSufijo
			// 
			this.ColSufijo.DataPropertyName = "Sufijo";
			this.ColSufijo.HeaderText = "Sufijo";
			this.ColSufijo.Name = "ColSufijo";
			this.ColSufijo.ReadOnly = true;
			// 
			// ColDescripcion
			// 
			this.ColDescripcion.DataPropertyName = "Descripcion";
			this.ColDescripcion.HeaderText = "Descripcion";
			this.ColDescripcion.Name = "ColDescripcion";
			this.ColDescripcion.ReadOnly = true;
			// 
			// ColColumna
			// 
			this.ColColumna.DataPropertyName = "Columna";
			this.ColColumna.HeaderText = "Columna";
			this.ColColumna.Name = "ColColumna";
			this.ColColumna.ReadOnly = true;
			// 
			// ColValoresVerdaderos
			// 
			this.ColValoresVerdaderos.DataPropertyName = "ValoresVerdaderosString";
			this.ColValoresVerdaderos.HeaderText = "Valor Verdadero";
			this.ColValoresVerdaderos.Name = "ColValoresVerdaderos";
			this.ColValoresVerdaderos.ReadOnly = true;
			// 
			// ColPorDefecto
			// 
			this.ColPorDefecto.DataPropertyName = "PorDefecto";
			this.ColPorDefecto.HeaderText = "Por Defecto";
			this.ColPorDefecto.Name = "ColPorDefecto";
			this.ColPorDefecto.ReadOnly = true;
			// 
			// ColEsComposicion
			// 
			this.ColEsComposicion.DataPropertyName = "EsComposicion";
			this.ColEsComposicion.HeaderText = "Composicion";
			this.ColEsComposicion.Name = "ColEsComposicion";
			this.ColEsComposicion.ReadOnly = true;
			// 
			// ColAliasComposicion
			// 
			this.ColAliasComposicion.DataPropertyName = "AliasComposicionString";
			this.ColAliasComposicion.HeaderText = "Alias Composicion";
			this.ColAliasComposicion.Name = "ColAliasComposicion";
			this.ColAliasComposicion.ReadOnly = true;
			// 
			// btnCancelar
			// 
			this.btnCancelar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancelar.Location = new System.Drawing.Point(191, 542);
			this.btnCancelar.Name = "btnCancelar";
			this.btnCancelar.Size = new System.Drawing.Size(75, 23);
			this.btnCancelar.TabIndex = 6;
			this.btnCancelar.Text = "Cancelar";
			this.btnCancelar.UseVisualStyleBackColor = true;
			// 
			// btnIngresar
			// 
			this.btnIngresar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnIngresar.Location = new System.Drawing.Point(424, 542);
			this.btnIngresar.Name = "btnIngresar";
			this.btnIngresar.Size = new System.Drawing.Size(75, 23);
			this.btnIngresar.TabIndex = 5;
			this.btnIngresar.Text = "Ingresar";
			this.btnIngresar.UseVisualStyleBackColor = true;
			this.btnIngresar.Click += new System.EventHandler(this.btnIngresar_Click);
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(276, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(230, 13);
			this.label1.TabIndex = 7;
			this.label1.Text = "Presione DELETE para eliminar una asignación";
			// 
			// btnExportarSufijosAExcel
			// 
			this.btnExportarSufijosAExcel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnExportarSufijosAExcel.Location = new System.Drawing.Point(512, 4);
			this.btnExportarSufijosAExcel.Name = "btnExportarSufijosAExcel";
			this.btnExportarSufijosAExcel.Size = new System.Drawing.Size(164, 23);
			this.btnExportarSufijosAExcel.TabIndex = 8;
			this.btnExportarSufijosAExcel.Text = "Exportar Sufijos a Excel";
			this.btnExportarSufijosAExcel.UseVisualStyleBackColor = true;
			this.btnExportarSufijosAExcel.Click += new System.EventHandler(this.btnExportarSufijosAExcel_Click);
			// 
			// saveFileDialog1
			// 
			this.saveFileDialog1.Filter = "Archivos Excel|*.xls;*.xlsx";
			// 
			// FormCamposSufijos
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancelar;
			this.ClientSize = new System.Drawing.Size(688, 578);
			this.Controls.Add(this.btnExportarSufijosAExcel);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnCancelar);
			this.Controls.Add(this.btnIngresar);
			this.Controls.Add(this.dataGridView1);
			this.Controls.Add(this.labelNcm);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormCamposSufijos";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "FormCamposSufijos";
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
