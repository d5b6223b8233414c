// Ejemplo: hace la parte del cliente Delphi de Kactus, que crea KNmLceseBD.KNmLcese por COM y lo llama.
// Uso: mono KNmLceseHost.exe <host:puerto> <servicio> <usuario> <clave>; luego lee de la entrada una operacion
// por linea, su nombre y sus argumentos separados por tabuladores, e imprime lo que devuelve.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KNmLceseBD;

namespace KNmLceseHost
{
    class Program
    {
        /// <summary>
        /// The single COM object for the whole run: Main logs in through it first and disposes it
        /// at the end, so every operation read from input goes through the same connection.
        /// </summary>
        static readonly KNmLcese com = new KNmLcese();

        static void Main(string[] args)
        {
            // args[0] is host:port and args[1] the service name; fewer than four arguments throw
            // IndexOutOfRangeException before any call is made.
            com.Set_Appserver(args[0], args[1]);
            // The first pass of the loop runs the login built from args[2] and args[3], exactly as
            // if it were a line of input.
            string[] linea = { "ProgramLogin", args[2], args[3] };
            // At end of input ReadLine gives null, the ?. makes linea null and the loop ends; an
            // empty line still gives {""}, which reaches the unknown-operation case.
            do
            {
                // Only COMException is caught, so the component's error text is printed and the
                // loop goes on; any other exception, such as a missing field or a bad int.Parse,
                // ends the program.
                try { Console.WriteLine(Ejecutar(linea)); }
                catch (COMException e) { Console.WriteLine("Error: " + e.Message); }
            } while ((linea = Console.ReadLine()?.Split('\t')) != null);
            com.Dispose();
        }

        // Los valores desde la posicion i como el arreglo de COM; sin ninguno, un Null de COM.
        static object Valores(string[] a, int i)
        {
            // All values arrive as strings: "Generic\ta\tb" gives Valores(a, 1) = {"a", "b"},
            // while "Generic" alone gives DBNull.Value.
            return a.Length > i ? a.Skip(i).ToArray<object>() : (object)DBNull.Value;
        }

        static string Texto(params object[] valores)
        {
            // Arrays are flattened one level with ", " and the parts are joined with "; ", so
            // Texto(0, new object[] { "ana" }, "") gives "0; ana; ". Newlines are escaped so that
            // each result stays on one output line.
            return string.Join("; ", valores.Select(v => v is object[] ? string.Join(", ", (object[])v) : Convert.ToString(v)))
                .Replace("\n", "\\n");
        }

        static string Ejecutar(string[] a)
        {
            // dueno starts as null and is passed by ref to the AS_ calls, and it is printed
            // afterwards to show what came back.
            object datos, parametros, dueno = null;
            string error;
            int n;
            switch (a[0])
            {
                case "ProgramLogin": return Texto(com.ProgramLogin(new object[] { a[1], a[2] }, out datos, out error), datos, error);
                case "BuscarFechaServidor": return Texto(com.BuscarFechaServidor());
                case "AsignaEmpresa": com.AsignaEmpresa(new object[] { a[1] }); return "";
                case "Generic": return Texto(com.Generic(Valores(a, 1), out datos), datos);
                case "EjecutarSQL": return Texto(com.EjecutarSQL(new object[] { a[1] }, out datos, out error), datos, error);
                case "ActualizarSalidas": com.ActualizarSalidas(a[1]); return "";
                // Fields 1 to 3 are the parameters, user type and user code; the program names
                // start at the fifth field.
                case "BuscarPathProgramaArreglo": com.BuscarPathProgramaArreglo(Valores(a, 4), a[1], a[2], a[3], out datos); return Texto(datos);
                case "GenerarRMT": return Texto(com.GenerarRMT(Valores(a, 1)));
                case "Procesar": return Texto(com.Procesar(Valores(a, 1), out datos, out error), datos, error);
                case "Progreso": return Texto(com.Progreso(new object[] { a[1] }, out datos, out error), datos, error);
                case "AS_GetProviderNames": return Texto(com.AS_GetProviderNames());
                case "AS_GetParams": return Texto(com.AS_GetParams(a[1], ref dueno), dueno);
                case "AS_GetRecords":
                    parametros = Valores(a, 4);
                    // Options is fixed at 0, a[2] is Count and a[3] is CommandText; the output
                    // shows the records, the count, the parameters and the owner data.
                    return Texto(com.AS_GetRecords(a[1], int.Parse(a[2]), out n, 0, a[3], ref parametros, ref dueno), n, parametros, dueno);
                case "AS_RowRequest": return Texto(com.AS_RowRequest(a[1], int.Parse(a[2]), int.Parse(a[3]), ref dueno), dueno);
                case "AS_DataRequest": return Texto(com.AS_DataRequest(a[1], Valores(a, 2)));
                case "AS_ApplyUpdates":
                    // The delta rows are the fields from a[3] on, joined by newlines:
                    // "AS_ApplyUpdates\tpersonas\t-1\t1|ana\t2|luis" sends "1|ana\n2|luis" with
                    // MaxErrors -1.
                    return Texto(com.AS_ApplyUpdates(a[1], string.Join("\n", a.Skip(3)), int.Parse(a[2]), out n, ref dueno), n, dueno);
                case "AS_Execute":
                    // The only parameter is one string, or null when it is absent; after the call,
                    // parametros holds whatever the component put back.
                    parametros = a.Length > 3 ? a[3] : null;
                    com.AS_Execute(a[1], a[2], ref parametros, ref dueno);
                    return Texto(parametros, dueno);
                default: return "Error: operacion desconocida " + a[0];
            }
        }
    }
}
