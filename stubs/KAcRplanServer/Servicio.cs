// Stand-in: ocupa el lugar del servidor de aplicaciones Kactus. Responde cada operación
// de IKAcRplanWCF a partir de lo recibido, la sesión y una base SQLite en memoria.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KAcRplanBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KAcRplanServer
{
    /// <summary>
    /// Una instancia por sesión; la base de datos es compartida por todas
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Servicio : IKAcRplanWCF
    {
        static SqliteConnection bd;
        static readonly object candado = new object();
        string usuario;
        string empresa;

        public static void CrearBaseDatos()
        {
            bd = new SqliteConnection("Data Source=:memory:");
            bd.Open();
            new SqliteCommand("CREATE TABLE PROGRAMAS(CODIGO, RUTA); CREATE TABLE SALIDAS(PROGRAMA, USUARIO, FECHA); " +
                "CREATE TABLE RMT(USUARIO, EMPRESA, DATOS)", bd).ExecuteNonQuery();
        }

        /// <summary>
        /// Rechaza la operación si ProgramLogin no ha tenido éxito en la sesión
        /// </summary>
        void ValidarSesion()
        {
            if (usuario == null)
                throw new FaultException("Sesión no iniciada");
        }

        /// <summary>
        /// Ejecuta sql con parámetros posicionales; devuelve las filas, o [filas afectadas] si no es consulta
        /// </summary>
        static object[] Ejecutar(string sql, IEnumerable<object> valores)
        {
            lock (candado)
            {
                SqliteCommand comando = new SqliteCommand(sql, bd);
                foreach (object valor in valores)
                    comando.Parameters.Add(new SqliteParameter { Value = valor });
                List<object> filas = new List<object>();
                using (SqliteDataReader lector = comando.ExecuteReader())
                {
                    while (lector.Read())
                    {
                        object[] fila = new object[lector.FieldCount];
                        for (int i = 0; i < fila.Length; i++)
                            fila[i] = lector.IsDBNull(i) ? null : lector.GetValue(i);
                        filas.Add(fila);
                    }
                    if (lector.FieldCount == 0)
                        filas.Add(lector.RecordsAffected);
                }
                return filas.ToArray();
            }
        }

        /// <summary>
        /// Como Ejecutar, pero un error de la base llega al cliente como FaultException
        /// </summary>
        static object[] Consultar(string sql, params object[] valores)
        {
            try
            {
                return Ejecutar(sql, valores);
            }
            catch (SqliteException ex)
            {
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Nombre de tabla o columna entre comillas para SQL
        /// </summary>
        static string Citar(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        static string[] Columnas(string provider)
        {
            lock (candado)
            {
                try
                {
                    using (SqliteDataReader lector = new SqliteCommand("SELECT * FROM " + Citar(provider) + " LIMIT 0", bd).ExecuteReader())
                        return Enumerable.Range(0, lector.FieldCount).Select(lector.GetName).ToArray();
                }
                catch (SqliteException ex)
                {
                    throw new FaultException(ex.Message);
                }
            }
        }

        /// <summary>
        /// Filas del provider cuyas primeras columnas igualan, en orden, los valores de datos
        /// (cada elemento partido por ';', sin los vacíos)
        /// </summary>
        static object[] Seleccionar(string provider, object[] datos)
        {
            string[] columnas = Columnas(provider);
            object[] valores = datos.SelectMany(d => Convert.ToString(d).Split(';')).Where(v => v != "").ToArray<object>();
            string filtro = string.Join(" AND ", columnas.Take(valores.Length).Select(c => Citar(c) + " = ?"));
            return Consultar("SELECT * FROM " + Citar(provider) + (filtro == "" ? "" : " WHERE " + filtro), valores);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            string insertar = "INSERT INTO " + Citar(ProviderName) + " VALUES (" + string.Join(", ", Columnas(ProviderName).Select(c => "?")) + ")";
            object[][] filas = ((object[])Delta).Cast<object[]>().ToArray();
            List<object> errores = new List<object>();
            lock (candado)
            {
                Consultar("BEGIN");
                foreach (object[] fila in filas)
                {
                    try
                    {
                        Ejecutar(insertar, fila);
                    }
                    catch (SqliteException ex)
                    {
                        errores.Add(ex.Message);
                    }
                }
                ErrorCount = errores.Count;
                Consultar(MaxErrors >= 0 && ErrorCount > MaxErrors ? "ROLLBACK" : "COMMIT");
            }
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            object[] filas = Seleccionar(ProviderName, Params);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return Seleccionar(ProviderName, Data);
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            // El contrato no da tipos conocidos a esta operación: los nombres van en un texto separado por ';'
            return string.Join(";", Consultar("SELECT name FROM sqlite_master WHERE type = 'table'").Select(f => ((object[])f)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            return Columnas(ProviderName).ToArray<object>();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            string primera = Citar(Columnas(ProviderName)[0]);
            return Consultar("SELECT * FROM " + Citar(ProviderName) + " WHERE " + primera + " = ? LIMIT 1", Row).FirstOrDefault() ?? new object[0];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            Consultar(CommandText, Params as object[] ?? new[] { Params });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuarioIn = pDataIN == null || pDataIN.Length == 0 ? "" : Convert.ToString(pDataIN[0]);
            pDataOUT = new object[0];
            if (usuarioIn == "")
            {
                pStError = "Usuario no informado";
                return 1;
            }
            usuario = usuarioIn;
            pDataOUT = new object[] { usuario, OperationContext.Current.SessionId };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            try
            {
                string argumentos = string.Join(", ", pDataIN.Skip(1).Select(a => "?"));
                pDataOUT = (object[])Ejecutar("SELECT " + pDataIN[0] + "(" + argumentos + ")", pDataIN.Skip(1))[0];
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[] { ex.Message };
                return 1;
            }
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            Consultar("INSERT INTO SALIDAS VALUES (?, ?, ?)", pStCodProg, usuario, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pArrPrograma.Select(p => ((object[])Consultar("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", p).FirstOrDefault() ?? new object[] { "" })[0]).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            Consultar("INSERT INTO RMT VALUES (?, ?, ?)", usuario, empresa, string.Join(";", pDataIN));
            return Convert.ToInt32(((object[])Consultar("SELECT COUNT(*) FROM RMT WHERE USUARIO = ?", usuario)[0])[0]);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            try
            {
                pDataOUT = Ejecutar(Convert.ToString(pDataIN[0]), pDataIN.Skip(1));
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
