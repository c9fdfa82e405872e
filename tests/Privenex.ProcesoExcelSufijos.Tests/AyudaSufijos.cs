using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Privenex.ProcesoExcelSufijos.Tests
{
	/// <summary>
	/// Base del stand-in de SQL Server, acceso a miembros privados y conducción de dialogos modales
	/// </summary>
	internal static class AyudaSufijos
	{
		private const BindingFlags Todo = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
		private static readonly Type programa = typeof(ImportadorExcel).Assembly.GetType("Privenex.ProcesoExcelSufijos.Program");

		static AyudaSufijos()
		{
			// Bajo Mono el testhost no aplica las redirecciones del .dll.config, y los .resx de los forms
			// piden System.Resources.Extensions 4.0.0.0: se carga la de la carpeta de las pruebas
			AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
				e.Name.StartsWith("System.Resources.Extensions,") ? Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "System.Resources.Extensions.dll")) : null;
		}

		/// <summary>
		/// Base nueva del stand-in (con las tablas de SINTIA) mas el script de las tablas de asignaciones.
		/// Queda como Program.ConnectionString
		/// </summary>
		public static string CrearBase()
		{
			var servidor = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN") ?? "127.0.0.1,14330";
			var cs = $"Data Source={servidor};Initial Catalog=Sufijos{Guid.NewGuid():N};User ID=sa;Password=x";
			var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (!Directory.Exists(Path.Combine(dir.FullName, "InstaladorSQL")))
				dir = dir.Parent;
			var script = File.ReadAllText(Path.Combine(dir.FullName, "InstaladorSQL", "scripts", "TablasSufijosExcel.sql"));
			using (var cn = new SqlConnection(cs))
			{
				cn.Open();
				foreach (var lote in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline).Where(l => l.Trim() != ""))
					new SqlCommand(lote, cn).ExecuteNonQuery();
			}
			programa.GetField("ConnectionString", Todo).SetValue(null, cs);
			FormPrincipal();
			return cs;
		}

		/// <summary>
		/// ShowDialogInvoke muestra los dialogos en el hilo de MainForm: el de la prueba
		/// </summary>
		public static void FormPrincipal()
		{
			var form = new Form();
			var handle = form.Handle;
			programa.GetProperty("MainForm", Todo).SetValue(null, form);
		}

		public static T Crear<T>(params object[] args) =>
			(T)Activator.CreateInstance(typeof(T), Todo, null, args, null);

		public static T Campo<T>(object o, string nombre) =>
			(T)o.GetType().GetField(nombre, Todo).GetValue(o);

		public static object Llamar(object o, string metodo, params object[] args)
		{
			try
			{
				return (o as Type ?? o.GetType()).GetMethod(metodo, Todo).Invoke(o is Type ? null : o, args);
			}
			catch (TargetInvocationException ex)
			{
				throw ex.InnerException;
			}
		}

		/// <summary>
		/// Selecciona la fila de la grilla (de nombre dataGridView1) cuyo objeto cumple la condición y hace doble click
		/// </summary>
		public static void DobleClick<T>(Form f, Func<T, bool> condicion) =>
			Llamar(f, "dataGridView1_DoubleClick", Seleccionar(f, condicion), EventArgs.Empty);

		/// <summary>
		/// Selecciona en dataGridView1 la fila cuyo elemento cumple la condicion y devuelve la grilla
		/// </summary>
		public static DataGridView Seleccionar<T>(Form f, Func<T, bool> condicion)
		{
			var grilla = Campo<DataGridView>(f, "dataGridView1");
			var fila = grilla.Rows.Cast<DataGridViewRow>().First(r => condicion((T)r.DataBoundItem));
			grilla.CurrentCell = fila.Cells[0];
			fila.Selected = true;
			return grilla;
		}

		/// <summary>
		/// Corre accion mientras un timer hace, en orden, cada paso sobre el dialogo que queda arriba,
		/// cuando su titulo empieza con el del paso (y no es el del paso anterior). Falla si algún paso no se hizo; a los 20 segundos
		/// cancela los dialogos abiertos para no dejar ninguno esperando. Un paso cuyo titulo empieza con "?" puede no hacerse.
		/// </summary>
		public static void Conducir(Action accion, params (string titulo, Action<Form> paso)[] pasos)
		{
			var pendientes = new Queue<(string titulo, Action<Form> paso)>(pasos);
			var inicio = DateTime.Now;
			Exception error = null;
			Form ultimo = null;
			using (var timer = new Timer { Interval = 100 })
			{
				timer.Tick += (s, e) =>
				{
					var arriba = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
					if (arriba == null)
						return;
					if (DateTime.Now - inicio > TimeSpan.FromSeconds(20))
						arriba.DialogResult = DialogResult.Cancel;
					else if (pendientes.Count > 0 && arriba != ultimo && arriba.Text.StartsWith(pendientes.Peek().titulo.TrimStart('?')))
					{
						ultimo = arriba;
						var paso = pendientes.Dequeue().paso;
						arriba.BeginInvoke(new Action(() =>
						{
							try { paso(arriba); }
							catch (Exception ex) { error = error ?? ex; arriba.DialogResult = DialogResult.Cancel; }
						}));
					}
				};
				timer.Start();
				accion();
			}
			if (error != null)
				throw new Exception("Fallo un paso", error);
			Assert.Empty(pendientes.Select(p => p.titulo).Where(t => !t.StartsWith("?")));
		}
	}
}
