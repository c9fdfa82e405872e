/*
 * Modal dialog that edits one suffix-to-column assignment (CampoSufijo) without changing the
 * object it receives. Mostrar builds the form and the private constructor copies the assignment
 * into the controls. After OK, NuevoCampo reads the controls back into a fresh CampoSufijo, and
 * the caller also gets the apply-to-all-NCMs check. With an Excel sheet the column is picked from
 * its column names; without one it is typed freely.
 */
using Privenex.ProcesoExcelSufijos.DA;
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace Privenex.ProcesoExcelSufijos
{
	public class FormEditarCampoSufijo : Form
	{
		/// <summary>
		/// The assignment being edited; it is only read, to fill the controls and to copy NCM,
		/// Sufijo and Descripcion into the result.
		/// </summary>
		private readonly CampoSufijo campo;

		private Label labelSufijo;
		private Label label1;
		private ComboBox comboColumna;
		private GroupBox groupBox4Letras;
		private Label label2;
		private TextBox textValoresVerdaderos;
		private RadioButton radioExacto;
		private RadioButton radioContiene;
		private CheckBox checkPorDefecto;
		private CheckBox checkEsComposicion;
		private Label label3;
		private TextBox textAliasComposicion;
		private CheckBox checkModificarMasivo;
		private Button btnAceptar;
		private Button btnCancelar;

		private FormEditarCampoSufijo(DataTable dt, CampoSufijo campo)
		{
			this.InitializeComponent();
			this.campo = campo;
			this.Text = $"Asignación del sufijo {campo.Sufijo} - {Program.NombreAplicacion}";
			this.labelSufijo.Text = $"Sufijo {campo.Sufijo} - {campo.Descripcion}";

			// Con excel la columna se elige de sus columnas, sin excel se escribe
			if (dt != null)
			{
				this.comboColumna.Items.AddRange(dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
				// The saved column shows as selected only when it is one of the sheet's column
				// names.
				this.comboColumna.SelectedItem = campo.Columna;
			}
			else
			{
				this.comboColumna.DropDownStyle = ComboBoxStyle.DropDown;
				this.comboColumna.Text = campo.Columna;
			}

			// Los sufijos de 2 letras solo llevan la columna
			this.groupBox4Letras.Enabled = campo.Sufijo.Length == 4;
			// A null list shows as an empty box; on OK a four-letter suffix then gets an empty
			// list, not null.
			this.textValoresVerdaderos.Lines = campo.ValoresVerdaderos?.ToArray() ?? new string[0];
			this.radioContiene.Checked = campo.MatcheoValoresVerdaderos == MatcheoValoresVerdaderos.Contiene;
			// Any matching mode other than Contiene shows as Exacto, and is saved as Exacto on OK.
			this.radioExacto.Checked = !this.radioContiene.Checked;
			this.checkPorDefecto.Checked = campo.PorDefecto;
			this.checkEsComposicion.Checked = campo.EsComposicion;
			this.textAliasComposicion.Lines = campo.AliasComposicion?.ToArray() ?? new string[0];
		}

		/// <summary>
		/// Mostrar form
		/// </summary>
		/// <param name="dt">Hoja del excel, o null si no hay excel</param>
		/// <param name="campo">Asignación a editar. No se modifica</param>
		/// <returns>La nueva asignación, y si se aplica a todos los NCMs</returns>
		public static (DialogResult dr, CampoSufijo nuevoCampo, bool ModificarMasivo) Mostrar(DataTable dt, CampoSufijo campo)
		{
			using (FormEditarCampoSufijo form = new FormEditarCampoSufijo(dt, campo))
			{
				var dr = form.ShowDialogInvoke();
				if (dr == DialogResult.OK)
				{
					// NuevoCampo runs before the using block disposes the form, while the controls
					// still hold the user's input.
					return (dr, form.NuevoCampo(), form.checkModificarMasivo.Checked);
				}
				else
				{
					// On cancel or any other result there is no new assignment and the mass-apply
					// flag is false.
					return (dr, null, false);
				}
			}
		}

		private CampoSufijo NuevoCampo()
		{
			// Whitespace-only column text is stored as null.
			var nuevoCampo = new CampoSufijo
			{
				NCM = campo.NCM,
				Sufijo = campo.Sufijo,
				Descripcion = campo.Descripcion,
				Columna = String.IsNullOrWhiteSpace(comboColumna.Text) ? null : comboColumna.Text
			};
			// Same length test that enables the group box; for other suffixes the list and flag
			// fields of the new assignment are left unset, so values in the disabled group are
			// never read.
			if (campo.Sufijo.Length == 4)
			{
				// Each line is trimmed and blank ones dropped: lines " A ", "" and "B" give ["A",
				// "B"].
				nuevoCampo.ValoresVerdaderos = textValoresVerdaderos.Lines.Select(l => l.Trim()).Where(l => l != "").ToList();
				nuevoCampo.MatcheoValoresVerdaderos = radioContiene.Checked ? MatcheoValoresVerdaderos.Contiene : MatcheoValoresVerdaderos.Exacto;
				nuevoCampo.PorDefecto = checkPorDefecto.Checked;
				nuevoCampo.EsComposicion = checkEsComposicion.Checked;
				nuevoCampo.AliasComposicion = textAliasComposicion.Lines.Select(l => l.Trim()).Where(l => l != "").ToList();
			}
			return nuevoCampo;
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.labelSufijo = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.comboColumna = new System.Windows.Forms.ComboBox();
			this.groupBox4Letras = new System.Windows.Forms.GroupBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textValoresVerdaderos = new System.Windows.Forms.TextBox();
			this.radioExacto = new System.Windows.Forms.RadioButton();
			this.radioContiene = new System.Windows.Forms.RadioButton();
			this.checkPorDefecto = new System.Windows.Forms.CheckBox();
			this.checkEsComposicion = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.textAliasComposicion = new System.Windows.Forms.TextBox();
			this.checkModificarMasivo = new System.Windows.Forms.CheckBox();
			this.btnAceptar = new System.Windows.Forms.Button();
			this.btnCancelar = new System.Windows.Forms.Button();
			this.groupBox4Letras.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelSufijo
			// 
			this.labelSufijo.AutoSize = true;
			this.labelSufijo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelSufijo.Location = new System.Drawing.Point(12, 12);
			this.labelSufijo.Name = "labelSufijo";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 45);
			this.label1.Name = "label1";
			this.label1.Text = "Columna";
			// 
			// comboColumna
			// 
			this.comboColumna.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboColumna.Location = new System.Drawing.Point(80, 42);
			this.comboColumna.Name = "comboColumna";
			this.comboColumna.Size = new System.Drawing.Size(290, 21);
			this.comboColumna.TabIndex = 0;
			// 
			// groupBox4Letras
			// 
			this.groupBox4Letras.Controls.Add(this.label2);
			this.groupBox4Letras.Controls.Add(this.textValoresVerdaderos);
			this.groupBox4Letras.Controls.Add(this.radioExacto);
			this.groupBox4Letras.Controls.Add(this.radioContiene);
			this.groupBox4Letras.Controls.Add(this.checkPorDefecto);
			this.groupBox4Letras.Controls.Add(this.checkEsComposicion);
			this.groupBox4Letras.Controls.Add(this.label3);
			this.groupBox4Letras.Controls.Add(this.textAliasComposicion);
			this.groupBox4Letras.Location = new System.Drawing.Point(12, 75);
			this.groupBox4Letras.Name = "groupBox4Letras";
			this.groupBox4Letras.Size = new System.Drawing.Size(358, 300);
			this.groupBox4Letras.TabIndex = 1;
			this.groupBox4Letras.TabStop = false;
			this.groupBox4Letras.Text = "Sufijos de 4 letras";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(10, 20);
			this.label2.Name = "label2";
			this.label2.Text = "Valores verdaderos (uno por linea)";
			// 
			// textValoresVerdaderos
			// 
			this.textValoresVerdaderos.Location = new System.Drawing.Point(13, 38);
			this.textValoresVerdaderos.Multiline = true;
			this.textValoresVerdaderos.Name = "textValoresVerdaderos";
			this.textValoresVerdaderos.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textValoresVerdaderos.Size = new System.Drawing.Size(332, 80);
			this.textValoresVerdaderos.TabIndex = 0;
			// 
			// radioExacto
			// 
			this.radioExacto.AutoSize = true;
			this.radioExacto.Location = new System.Drawing.Point(13, 124);
			this.radioExacto.Name = "radioExacto";
			this.radioExacto.TabIndex = 1;
			this.radioExacto.Text = "Exacto";
			// 
			// radioContiene
			// 
			this.radioContiene.AutoSize = true;
			this.radioContiene.Location = new System.Drawing.Point(120, 124);
			this.radioContiene.Name = "radioContiene";
			this.radioContiene.TabIndex = 2;
			this.radioContiene.Text = "Contiene";
			// 
			// checkPorDefecto
			// 
			this.checkPorDefecto.AutoSize = true;
			this.checkPorDefecto.Location = new System.Drawing.Point(13, 150);
			this.checkPorDefecto.Name = "checkPorDefecto";
			this.checkPorDefecto.TabIndex = 3;
			this.checkPorDefecto.Text = "Por defecto";
			// 
			// checkEsComposicion
			// 
			this.checkEsComposicion.AutoSize = true;
			this.checkEsComposicion.Location = new System.Drawing.Point(120, 150);
			this.checkEsComposicion.Name = "checkEsComposicion";
			this.checkEsComposicion.TabIndex = 4;
			this.checkEsComposicion.Text = "Es composición";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(10, 178);
			this.label3.Name = "label3";
			this.label3.Text = "Alias de composición (uno por linea)";
			// 
			// textAliasComposicion
			// 
			this.textAliasComposicion.Location = new System.Drawing.Point(13, 196);
			this.textAliasComposicion.Multiline = true;
			this.textAliasComposicion.Name = "textAliasComposicion";
			this.textAliasComposicion.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textAliasComposicion.Size = new System.Drawing.Size(332, 90);
			this.textAliasComposicion.TabIndex = 5;
			// 
			// checkModificarMasivo
			// 
			this.checkModificarMasivo.AutoSize = true;
			this.checkModificarMasivo.Location = new System.Drawing.Point(12, 385);
			this.checkModificarMasivo.Name = "checkModificarMasivo";
			this.checkModificarMasivo.TabIndex = 2;
			this.checkModificarMasivo.Text = "Aplicar a todos los NCMs que tienen este sufijo";
			// 
			// btnAceptar
			// 
			this.btnAceptar.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnAceptar.Location = new System.Drawing.Point(214, 415);
			this.btnAceptar.Name = "btnAceptar";
			this.btnAceptar.Size = new System.Drawing.Size(75, 23);
			this.btnAceptar.TabIndex = 3;
			this.btnAceptar.Text = "Aceptar";
			// 
			// btnCancelar
			// 
			this.btnCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancelar.Location = new System.Drawing.Point(295, 415);
			this.btnCancelar.Name = "btnCancelar";
			this.btnCancelar.Size = new System.Drawing.Size(75, 23);
			this.btnCancelar.TabIndex = 4;
			this.btnCancelar.Text = "Cancelar";
			// 
			// FormEditarCampoSufijo
			// 
			this.CancelButton = this.btnCancelar;
			this.ClientSize = new System.Drawing.Size(384, 450);
			this.Controls.Add(this.labelSufijo);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboColumna);
			this.Controls.Add(this.groupBox4Letras);
			this.Controls.Add(this.checkModificarMasivo);
			this.Controls.Add(this.btnAceptar);
			this.Controls.Add(this.btnCancelar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormEditarCampoSufijo";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.groupBox4Letras.ResumeLayout(false);
			this.groupBox4Letras.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
