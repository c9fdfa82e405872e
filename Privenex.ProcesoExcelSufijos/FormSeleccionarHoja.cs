/*
 * A modal dialog for picking one sheet name from a workbook. Mostrar builds the private form,
 * shows it, and returns the chosen name with the DialogResult. The combo is read before the form
 * is disposed, and the name is returned even on cancel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Privenex.ProcesoExcelSufijos
{
	public class FormSeleccionarHoja : Form
	{
		private Label label1;
		private ComboBox comboHojas;
		private Button btnAceptar;
		private Button btnCancelar;

		private FormSeleccionarHoja(IEnumerable<string> nombresHojas)
		{
			this.InitializeComponent();
			this.Text = $"Seleccionar hoja - {Program.NombreAplicacion}";

			this.comboHojas.Items.AddRange(nombresHojas.ToArray());
			// This needs at least one sheet name, because index 0 on an empty combo throws
			// ArgumentOutOfRangeException.
			this.comboHojas.SelectedIndex = 0;
		}

		/// <summary>
		/// Mostrar form
		/// </summary>
		/// <param name="nombresHojas">Hojas del libro</param>
		/// <returns>La hoja elegida</returns>
		public static (DialogResult dr, string nombreHoja) Mostrar(IEnumerable<string> nombresHojas)
		{
			using (FormSeleccionarHoja form = new FormSeleccionarHoja(nombresHojas))
			{
				var dr = form.ShowDialogInvoke();
				return (dr, (string)form.comboHojas.SelectedItem);
			}
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.comboHojas = new System.Windows.Forms.ComboBox();
			this.btnAceptar = new System.Windows.Forms.Button();
			this.btnCancelar = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Text = "El excel tiene varias hojas. Seleccione la hoja a cargar:";
			// 
			// comboHojas
			// 
			this.comboHojas.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboHojas.Location = new System.Drawing.Point(15, 40);
			this.comboHojas.Name = "comboHojas";
			this.comboHojas.Size = new System.Drawing.Size(300, 21);
			this.comboHojas.TabIndex = 0;
			// 
			// btnAceptar
			// 
			this.btnAceptar.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnAceptar.Location = new System.Drawing.Point(159, 75);
			this.btnAceptar.Name = "btnAceptar";
			this.btnAceptar.Size = new System.Drawing.Size(75, 23);
			this.btnAceptar.TabIndex = 1;
			this.btnAceptar.Text = "Aceptar";
			// 
			// btnCancelar
			// 
			this.btnCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancelar.Location = new System.Drawing.Point(240, 75);
			this.btnCancelar.Name = "btnCancelar";
			this.btnCancelar.Size = new System.Drawing.Size(75, 23);
			this.btnCancelar.TabIndex = 2;
			this.btnCancelar.Text = "Cancelar";
			// 
			// FormSeleccionarHoja
			// 
			this.AcceptButton = this.btnAceptar;
			this.CancelButton = this.btnCancelar;
			this.ClientSize = new System.Drawing.Size(330, 110);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboHojas);
			this.Controls.Add(this.btnAceptar);
			this.Controls.Add(this.btnCancelar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormSeleccionarHoja";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
