/*
 * Console client that drives KAcRplan by hand. It points the object at the server given in args[0]
 * and args[1], logs in with the remaining arguments, then reads standard input line by line until
 * it ends. Each line is split on '|'. Its first field picks the KAcRplan method in Llamar, and the
 * other fields become that call's arguments through Campo, Arreglo and Parametros. Every result,
 * out value and ref value is printed by Mostrar as "name: value". A COMException only ends the
 * current line; any other exception, such as a missing field or a non-numeric count, ends the
 * program.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using KAcRplanBD;

namespace KAcRplanClient
{
    /// <summary>
    /// Hace la parte del cliente COM: KAcRplanClient host:puerto servicio usuario [valor de login ...],
    /// luego una llamada por línea de la entrada, campos separados por '|'
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            using KAcRplan kactus = new KAcRplan();
            kactus.Set_Appserver(args[0], args[1]);
            // Everything after host:port and the service name goes to the login as strings, so
            // "h:9000 KAcRplan ana clave" sends {"ana", "clave"}; the input loop runs whatever
            // code the login returns.
            int login = kactus.ProgramLogin(args.Skip(2).ToArray<object>(), out object datosLogin, out string errorLogin);
            Mostrar("ProgramLogin", login);
            Mostrar("p_data_out", datosLogin);
            Mostrar("p_txtError", errorLogin);
            string linea;
            while ((linea = Console.ReadLine()) != null)
            {
                try
                {
                    // For "AS_GetRecords|GR|-1|2" the fields are c[0] = "AS_GetRecords", c[1] =
                    // "GR", c[2] = "-1", and "2" is the parameter.
                    Llamar(kactus, linea.Split('|'));
                }
                catch (COMException ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// El campo null es DBNull.Value, como lo envía un cliente MIDAS
        /// </summary>
        static object Campo(string campo)
        {
            // Only the exact text "null" becomes DBNull; "NULL" or an empty field stay text.
            return campo == "null" ? DBNull.Value : campo;
        }

        /// <summary>
        /// Los campos como object[], o DBNull si el único campo es null
        /// </summary>
        static object Arreglo(string[] campos)
        {
            // A single "null" gives DBNull instead of a one-element array; no fields at all give
            // an empty object[], and "null" among several fields stays text.
            return campos.Length == 1 && campos[0] == "null" ? DBNull.Value : campos.ToArray<object>();
        }

        /// <summary>
        /// Un valor si hay un solo campo, si no un object[]
        /// </summary>
        static object Parametros(string[] campos)
        {
            // One field goes through Campo, so "2" is sent as a plain string and "null" as DBNull;
            // several fields are sent as strings, "null" included, and no fields give an empty
            // object[].
            return campos.Length == 1 ? Campo(campos[0]) : campos.ToArray<object>();
        }

        static void Llamar(KAcRplan kactus, string[] c)
        {
            string[] resto = c.Skip(1).ToArray();
            // owner starts null on every line and is printed after each call that takes it by ref.
            object owner = null, parametros, datos;
            int cuenta;
            string error;
            switch (c[0])
            {
                case "AS_GetProviderNames":
                    Mostrar("resultado", kactus.AS_GetProviderNames());
                    break;
                case "AS_GetRecords":
                    parametros = Parametros(c.Skip(3).ToArray());
                    // Count comes from the line, while Options is always 0 and CommandText is
                    // empty.
                    Mostrar("resultado", kactus.AS_GetRecords(c[1], int.Parse(c[2]), out cuenta, 0, "", ref parametros, ref owner));
                    Mostrar("RecsOut", cuenta);
                    Mostrar("Params", parametros);
                    Mostrar("OwnerData", owner);
                    break;
                case "AS_ApplyUpdates":
                    // Each field after the error limit is one row with comma-separated values, all
                    // strings: "AS_ApplyUpdates|AU|-1|3,Eva|4,Rosa" sends two rows of two values.
                    object delta = c.Skip(3).Select(f => (object)f.Split(',').ToArray<object>()).ToArray();
                    Mostrar("resultado", kactus.AS_ApplyUpdates(c[1], delta, int.Parse(c[2]), out cuenta, ref owner));
                    Mostrar("ErrorCount", cuenta);
                    Mostrar("OwnerData", owner);
                    break;
                case "AS_DataRequest":
                    Mostrar("resultado", kactus.AS_DataRequest(c[1], Arreglo(c.Skip(2).ToArray())));
                    break;
                case "AS_GetParams":
                    Mostrar("resultado", kactus.AS_GetParams(c[1], ref owner));
                    Mostrar("OwnerData", owner);
                    break;
                case "AS_RowRequest":
                    Mostrar("resultado", kactus.AS_RowRequest(c[1], Campo(c[2]), int.Parse(c[3]), ref owner));
                    Mostrar("OwnerData", owner);
                    break;
                case "AS_Execute":
                    parametros = Parametros(c.Skip(3).ToArray());
                    kactus.AS_Execute(c[1], c[2], ref parametros, ref owner);
                    Mostrar("Params", parametros);
                    Mostrar("OwnerData", owner);
                    break;
                case "Generic":
                    Mostrar("resultado", kactus.Generic(Arreglo(resto), out datos));
                    Mostrar("pDataOUT", datos);
                    break;
                case "BuscarFechaServidor":
                    Mostrar("resultado", kactus.BuscarFechaServidor());
                    break;
                case "ActualizarSalidas":
                    kactus.ActualizarSalidas(c[1]);
                    // Void methods print "ok" only when they return, since a COMException skips
                    // this line.
                    Mostrar("resultado", "ok");
                    break;
                case "BuscarPathProgramaArreglo":
                    // The three text arguments come from fields 1 to 3, and the program codes from
                    // field 4 on.
                    kactus.BuscarPathProgramaArreglo(Arreglo(c.Skip(4).ToArray()), c[1], c[2], c[3], out datos);
                    Mostrar("pDataOUT", datos);
                    break;
                case "GenerarRMT":
                    Mostrar("resultado", kactus.GenerarRMT(Arreglo(resto)));
                    break;
                case "AsignaEmpresa":
                    kactus.AsignaEmpresa(Arreglo(resto));
                    Mostrar("resultado", "ok");
                    break;
                case "EjecutarSQL":
                    Mostrar("resultado", kactus.EjecutarSQL(Arreglo(resto), out datos, out error));
                    Mostrar("pDataOUT", datos);
                    Mostrar("pStError", error);
                    break;
                default:
                    // An unknown name is reported and the loop goes on to the next line.
                    Console.WriteLine("error: operación desconocida " + c[0]);
                    break;
            }
        }

        static string Texto(object valor)
        {
            // Nested arrays are flattened recursively with " | ", so {2, "Luis"} prints "2 |
            // Luis".
            if (valor is object[] arreglo)
                return string.Join(" | ", arreglo.Select(Texto));
            // DBNull and null print as different words so they can be told apart; other values use
            // the invariant culture, so dates and numbers print the same under any locale.
            return valor is DBNull ? "DBNull" : valor == null ? "null" : Convert.ToString(valor, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Un arreglo de filas se muestra una fila por línea
        /// </summary>
        static void Mostrar(string nombre, object valor)
        {
            // Only a non-empty array whose elements are all arrays is taken as rows:
            // {{1,"Ana"},{2,"Luis"}} prints "resultado:", then "  1 | Ana" and "  2 | Luis". An
            // empty array prints the name with nothing after it.
            if (valor is object[] filas && filas.Length > 0 && filas.All(f => f is object[]))
            {
                Console.WriteLine(nombre + ":");
                foreach (object fila in filas)
                    Console.WriteLine("  " + Texto(fila));
            }
            else
                Console.WriteLine(nombre + ": " + Texto(valor));
        }
    }
}
