using System.Threading.Tasks;
using System;
using System.Windows.Forms;
namespace Privenex.ProcesoExcelSufijos
{
    public static class TryCatchHelpers
    {
        /// <summary>
        /// Invoca al metodo func y ejecuta catchFunc si sucede una exception de tipo E
        /// </summary>
        /// <typeparam name="T">return type of func and catchFunc</typeparam>
        /// <typeparam name="E">typeof the exception to catch</typeparam>
        /// <param name="func"></param>
        /// <param name="catchFunc"></param>
        /// <returns></returns>
        public static Func<T> TryCatch<T, E>(Func<T> func, Func<E, T> catchFunc) where E : System.Exception
        {
            // Only builds the wrapper, and nothing runs until it is invoked. Exceptions of type E
            // or derived from it go to catchFunc. Anything else propagates, as does anything
            // thrown by catchFunc.
            return () =>
            {
                try
                {
                    return func();
                }
                catch (E e)
                {
                    return catchFunc(e);
                }
            };
        }
        /// <summary>
        /// Invoca al metodo func y ejecuta catchFunc si sucede una exception de tipo E
        /// 
        /// Main difference with TryCatch function is that it works with Tasks
        /// </summary>
        /// <typeparam name="V">parameter type of func and catchFunc, normally System.Threading.Tasks.VoidTaskResult</typeparam>
        /// <typeparam name="T">return type of func and catchFunc</typeparam>
        /// <typeparam name="E">typeof the exception to catch</typeparam>
        /// <param name="func"></param>
        /// <param name="catchFunc"></param>
        /// <returns></returns>
        public static Func<Task<V>, T> TryCatch<V, T, E>(Func<Task<V>, T> func, Func<E, T> catchFunc) where E : System.Exception
        {
            // Takes the antecedent task, in the shape ContinueWith expects. Only what func throws
            // is caught, and reading Result of a faulted task throws AggregateException, so E must
            // match it.
            return (Task<V> task) =>
            {
                try
                {
                    return func(task);
                }
                catch (E e)
                {
                    return catchFunc(e);
                }
            };
        }
    }
}
