using System.Threading.Tasks;
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace Privenex.ProcesoExcelSufijos
{
    public static class MetodosExtension
    {
        [DllImport("user32", EntryPoint = "SetForegroundWindow")]
        private static extern int SetForegroundWindow(IntPtr hwnd);

        /// <summary>
        /// Fuerza la llamada a SetForeground desde el thread del Form, ya que en algunas circunstancias no funciona si es hecho desde otro thread.
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        public static DialogResult ShowDialogInvoke(this Form form)
        {
            if (form == null)
                throw new ArgumentNullException(nameof(form));
            // This checks MainForm rather than form for the calling thread, so Main must have set
            // MainForm first. Off the UI thread, the dialog is shown through Invoke, and the
            // caller blocks until it closes.
            if (Program.MainForm.InvokeRequired)
            {
                // Attached only around the invoked call, so SetForegroundWindow runs just for
                // dialogs opened from another thread.
                form.Shown += Form_Shown;
                var r = (DialogResult)Program.MainForm.Invoke(new Func<DialogResult>(() => form.ShowDialog()));
                form.Shown -= Form_Shown;
                return r;
            }
            else
                return form.ShowDialog();
        }
        private static void Form_Shown(object sender, EventArgs e)
        {
            SetForegroundWindow(((Form)sender).Handle);
        }

        /// <summary>
        /// Muestra un ProgressDialog mientras se ejecuta la tarea
        /// </summary>
        /// <returns></returns>
        public static Task EjecutarConProgressDialog(this Form form, string mensaje, Func<Task> func)
        {
            // func runs at once on the calling thread, before the dialog appears. Only the task it
            // returns is awaited.
            return EjecutarConProgressDialog(form, mensaje, func());
        }

        /// <summary>
        /// Muestra un ProgressDialog mientras se ejecuta la tarea
        /// </summary>
        /// <returns></returns>
        public static Task<T> EjecutarConProgressDialog<T>(this Form form, string mensaje, Func<Task<T>> func)
        {
            return EjecutarConProgressDialog(form, mensaje, func());
        }

        /// <summary>
        /// Muestra un ProgressDialog mientras se ejecuta la tarea
        /// </summary>
        /// <returns></returns>
        public static async Task EjecutarConProgressDialog(this Form form, string mensaje, Task task)
        {
            using (var dialog = new ControlesPersonalisados.ProgressDialog(mensaje, FormStartPosition.CenterParent))
            {
                dialog.SetIndeterminado(true); //Si no hacemos esto, se va a poner en modo normal (0% - 100%) y no va a funcionar

                dialog.Show(form);
                // The form stays disabled while the dialog is up so no other work can be started.
                // The finally block re-enables it even when the task faults, and the exception
                // still reaches the caller.
                form.Enabled = false;
                try
                {
                    await task;
                }
                finally
                {
                    dialog.Close();
                    form.Enabled = true;
                    form.Focus();
                }
            }
        }


        /// <summary>
        /// Same as the non-generic overload, but returns the task's result.
        /// </summary>
        public static async Task<T> EjecutarConProgressDialog<T>(this Form form, string mensaje, Task<T> task)
        {
            using (var dialog = new ControlesPersonalisados.ProgressDialog(mensaje, FormStartPosition.CenterParent))
            {
                dialog.SetIndeterminado(true); //Si no hacemos esto, se va a poner en modo normal (0% - 100%) y no va a funcionar

                dialog.Show(form);
                form.Enabled = false;
                try
                {
                    return await task;
                }
                finally
                {
                    dialog.Close();
                    form.Enabled = true;
                    form.Focus();
                }
            }
        }
    }
}
