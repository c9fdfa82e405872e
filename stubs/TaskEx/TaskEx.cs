// Stand-in: replaces TaskEx of Microsoft.Bcl.Async, whose package is not served. The two overloads
// the program calls, handed to Task.Run.
namespace System.Threading.Tasks
{
    internal static class TaskEx
    {
        public static Task Run(Action accion) => Task.Run(accion);

        public static Task<TResult> Run<TResult>(Func<TResult> funcion) => Task.Run(funcion);
    }
}
