// Stand-in: replaces the MessageBoxConTextbox of the maker's controls library
// Privenex.ControlesPersonalisados, which is not here. A message box whose detail text sits in a
// read-only text box; called from any thread, it shows on the thread of the owner or of the first
// open form.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Privenex.ControlesPersonalisados
{
    public static class MessageBoxConTextbox
    {
        public static DialogResult Mostrar(string mensaje, string texto, string titulo, MessageBoxIcon icono) =>
            Mostrar(Application.OpenForms.Cast<Form>().FirstOrDefault(), mensaje, texto, titulo, icono);

        public static DialogResult Mostrar(IWin32Window owner, string mensaje, string texto, string titulo, MessageBoxIcon icono)
        {
            if (owner is Control control && control.InvokeRequired)
                return (DialogResult)control.Invoke(new Func<DialogResult>(() => Mostrar(owner, mensaje, texto, titulo, icono)));

            using (var form = new Form())
            {
                var icon = new PictureBox { Location = new Point(12, 12), Size = new Size(32, 32), Image = Icono(icono)?.ToBitmap() };
                var label = new Label { Text = mensaje, Location = new Point(56, 12), Size = new Size(356, 32) };
                var textBox = new TextBox { Text = texto, ReadOnly = true, Multiline = true, ScrollBars = ScrollBars.Vertical, Location = new Point(12, 52), Size = new Size(400, 120) };
                var aceptar = new Button { Text = "Aceptar", DialogResult = DialogResult.OK, Location = new Point(337, 182) };
                form.Controls.AddRange(new Control[] { icon, label, textBox, aceptar });
                form.AcceptButton = aceptar;
                form.Text = titulo;
                form.ClientSize = new Size(424, 217);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MaximizeBox = false;
                form.MinimizeBox = false;
                form.StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
                return owner == null ? form.ShowDialog() : form.ShowDialog(owner);
            }
        }

        private static Icon Icono(MessageBoxIcon icono)
        {
            switch (icono)
            {
                case MessageBoxIcon.Error: return SystemIcons.Error;
                case MessageBoxIcon.Warning: return SystemIcons.Warning;
                case MessageBoxIcon.Question: return SystemIcons.Question;
                case MessageBoxIcon.Information: return SystemIcons.Information;
                default: return null;
            }
        }
    }
}
