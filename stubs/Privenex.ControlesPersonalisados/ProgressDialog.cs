// Stand-in: replaces the ProgressDialog of the maker's controls library Privenex.ControlesPersonalisados,
// which is not here. A small dialog with a message and a progress bar; every method may be called
// from another thread and is carried out on the dialog's own thread.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Privenex.ControlesPersonalisados
{
    public class ProgressDialog : Form
    {
        private readonly Label labelMensaje;
        private readonly ProgressBar progressBar;
        private readonly Timer timerCerrar = new Timer { Interval = 100 };
        private volatile bool cerrar;

        public ProgressDialog(string mensaje, FormStartPosition posicion)
        {
            labelMensaje = new Label { Text = mensaje, Location = new Point(12, 12), Size = new Size(336, 20) };
            progressBar = new ProgressBar { Location = new Point(12, 40), Size = new Size(336, 23) };
            Controls.Add(labelMensaje);
            Controls.Add(progressBar);
            ClientSize = new Size(360, 78);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = posicion;
            Text = mensaje;
            timerCerrar.Tick += (s, e) => { if (cerrar) Close(); };
        }

        public void SetIndeterminado(bool indeterminado) =>
            EnHiloDelDialogo(() => progressBar.Style = indeterminado ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous);

        public void SetTexto(string texto) => EnHiloDelDialogo(() => labelMensaje.Text = texto);

        public void SetMaximo(int maximo) => EnHiloDelDialogo(() => progressBar.Maximum = maximo);

        public void ActualizarProgressBar(int valor) => EnHiloDelDialogo(() => progressBar.Value = Math.Min(valor, progressBar.Maximum));

        /// <summary>
        /// Cierra el dialogo desde cualquier hilo: el timer del dialogo lo cierra apenas se muestre, o
        /// apenas se cierre otro dialogo modal abierto encima.
        /// </summary>
        public void Cerrar() => cerrar = true;

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            timerCerrar.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            timerCerrar.Stop();
            base.OnFormClosed(e);
        }

        private void EnHiloDelDialogo(Action accion)
        {
            if (InvokeRequired)
                BeginInvoke(accion);
            else
                accion();
        }
    }
}
