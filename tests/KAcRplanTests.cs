/*
 * xUnit tests that call each KAcRplan method against the server process that ServidorKactus
 * starts. Through the class fixture, one server and its in-memory database serve every test in the
 * class, so each test creates a table under its own name (GR, AU, RR, ...) so that tables don't
 * clash. Conectar joins the way the host does, with Set_Appserver and then a login that must
 * succeed. ConTabla seeds two rows through EjecutarSQL. The assertions then check the values
 * KAcRplan hands back, including how DBNull, empty results and server faults come out.
 */
using System;
using System.Runtime.InteropServices;
using KAcRplanBD;
using Xunit;

namespace KAcRplanTests
{
    /// <summary>
    /// Un trabajo por prueba a través de KAcRplan, unido como lo hace el host: Set_Appserver y ProgramLogin
    /// </summary>
    public class KAcRplanTests : IClassFixture<ServidorKactus>
    {
        readonly ServidorKactus servidor;
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so owner starts null in every
        /// test.
        /// </summary>
        object owner = null;

        public KAcRplanTests(ServidorKactus servidor)
        {
            this.servidor = servidor;
        }

        KAcRplan Conectar(string usuario = "ana")
        {
            KAcRplan kactus = new KAcRplan();
            kactus.Set_Appserver(servidor.Direccion, "KAcRplan");
            // The login must return 0, so a refused session fails the test here instead of on a
            // later call.
            Assert.Equal(0, kactus.ProgramLogin(new object[] { usuario }, out _, out _));
            return kactus;
        }

        static object[] Sql(KAcRplan kactus, params object[] datos)
        {
            // The success code is asserted so a failing statement stops the test; the output is
            // the row array, such as {{4L}} for a COUNT.
            Assert.Equal(0, kactus.EjecutarSQL(datos, out object salida, out _));
            return (object[])salida;
        }

        /// <summary>
        /// Crea la tabla con las filas (1, Ana) y (2, Luis)
        /// </summary>
        static KAcRplan ConTabla(KAcRplan kactus, string tabla)
        {
            // INTEGER values come back from SQLite as long, which is why later expectations use 1L
            // and 2L.
            Sql(kactus, "CREATE TABLE " + tabla + "(ID INTEGER PRIMARY KEY, NOMBRE TEXT)");
            Sql(kactus, "INSERT INTO " + tabla + " VALUES (1, 'Ana'), (2, 'Luis')");
            return kactus;
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioORechazaUnoVacio()
        {
            using KAcRplan kactus = new KAcRplan();
            kactus.Set_Appserver(servidor.Direccion, "KAcRplan");
            // An empty user is refused with code 1 and that message; the next call, with an extra
            // login value, succeeds and returns the user first in its output.
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "" }, out _, out string error));
            Assert.Equal("Usuario no informado", error);
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out object salida, out _));
            Assert.Equal("ana", ((object[])salida)[0]);
        }

        [Fact]
        public void AS_GetRecords_DevuelveLasFilasDelParametro()
        {
            using KAcRplan kactus = ConTabla(Conectar(), "GR");
            // The server splits "2" on ';' and matches it to the first column, so only ID = 2 is
            // selected; the test also expects Params to come back as "".
            object parametros = "2";
            object filas = kactus.AS_GetRecords("GR", -1, out int cuenta, 0, null, ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { 2L, "Luis" } }, filas);
            Assert.Equal(1, cuenta);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void DBNull_PasaComoParametroVacio()
        {
            using KAcRplan kactus = ConTabla(Conectar(), "NULOS");
            // DBNull is expected to reach the server as no values, so Seleccionar builds no WHERE
            // and both seeded rows come back, for AS_GetRecords and AS_DataRequest alike.
            object parametros = DBNull.Value;
            Assert.Equal(2, ((object[])kactus.AS_GetRecords("NULOS", -1, out int cuenta, 0, "", ref parametros, ref owner)).Length);
            Assert.Equal(2, cuenta);
            Assert.Equal(2, ((object[])kactus.AS_DataRequest("NULOS", DBNull.Value)).Length);
        }

        [Fact]
        public void AS_ApplyUpdates_GuardaLasFilasYDevuelveDBNull()
        {
            using KAcRplan kactus = ConTabla(Conectar(), "AU");
            // MaxErrors -1 commits whatever fails; neither ID clashes, so 2 + 2 = 4 rows, and the
            // server's null result is expected to arrive as DBNull.
            object delta = new object[] { new object[] { 3, "Eva" }, new object[] { 4, "Rosa" } };
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("AU", delta, -1, out int errores, ref owner));
            Assert.Equal(0, errores);
            Assert.Equal(new object[] { new object[] { 4L } }, Sql(kactus, "SELECT COUNT(*) FROM AU"));
        }

        [Fact]
        public void AS_ApplyUpdates_ConMasErroresQueMaxErrors_NoGuardaNada()
        {
            using KAcRplan kactus = ConTabla(Conectar(), "AUE");
            // ID 1 already exists, giving one UNIQUE error; 1 > MaxErrors 0 rolls back the whole
            // batch, row 5 included, so the count stays 2.
            object delta = new object[] { new object[] { 1, "Doble" }, new object[] { 5, "Nuevo" } };
            object resultado = kactus.AS_ApplyUpdates("AUE", delta, 0, out int errores, ref owner);
            Assert.Equal(1, errores);
            Assert.Contains("UNIQUE", (string)((object[])resultado)[0]);
            Assert.Equal(new object[] { new object[] { 2L } }, Sql(kactus, "SELECT COUNT(*) FROM AUE"));
        }

        [Fact]
        public void AS_DataRequest_DevuelveLasFilasDeSusDatos()
        {
            using KAcRplan kactus = ConTabla(Conectar(), "DR");
            Assert.Equal(new object[] { new object[] { 1L, "Ana" } }, kactus.AS_DataRequest("DR", new object[] { "1" }));
        }

        [Fact]
        public void AS_GetProviderNames_ListaLaTablaCreada()
        {
            using KAcRplan kactus = ConTabla(Conectar(), "PN");
            // The names come as a single ';'-joined text, not as an array.
            Assert.Contains("PN", ((string)kactus.AS_GetProviderNames()).Split(';'));
        }

        [Fact]
        public void AS_GetParams_DaLasColumnas()
        {
            using KAcRplan kactus = ConTabla(Conectar(), "GP");
            Assert.Equal(new object[] { "ID", "NOMBRE" }, kactus.AS_GetParams("GP", ref owner));
        }

        [Fact]
        public void AS_RowRequest_DaLaFilaDeLaClave()
        {
            using KAcRplan kactus = ConTabla(Conectar(), "RR");
            // The key 2 is matched against the first column, ID.
            Assert.Equal(new object[] { 2L, "Luis" }, kactus.AS_RowRequest("RR", 2, 1, ref owner));
        }

        [Fact]
        public void AS_Execute_EjecutaElComandoConSusParametros()
        {
            using KAcRplan kactus = ConTabla(Conectar(), "EX");
            // The values fill the '?' marks in order: "Lucho" for NOMBRE and 2 for ID.
            object parametros = new object[] { "Lucho", 2 };
            kactus.AS_Execute("EX", "UPDATE EX SET NOMBRE = ? WHERE ID = ?", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { "Lucho" } }, Sql(kactus, "SELECT NOMBRE FROM EX WHERE ID = 2"));
        }

        [Fact]
        public void Generic_LlamaLaFuncionConSusArgumentos()
        {
            using KAcRplan kactus = Conectar();
            // The server runs SELECT upper(?) with "hola", and its single result row is the
            // output.
            Assert.Equal(0, kactus.Generic(new object[] { "upper", "hola" }, out object salida));
            Assert.Equal(new object[] { "HOLA" }, salida);
        }

        [Fact]
        public void BuscarFechaServidor_DaLaFechaDelServidor()
        {
            using KAcRplan kactus = Conectar();
            // The server runs on this machine, so its clock is the same; one minute each side
            // covers the call's delay.
            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RegistraLaSalidaDelPrograma()
        {
            using KAcRplan kactus = Conectar("salidas");
            // The stored user comes from the session's login, and filtering on program PSAL
            // isolates this test's row.
            kactus.ActualizarSalidas("PSAL");
            Assert.Equal(new object[] { new object[] { "salidas" } }, Sql(kactus, "SELECT USUARIO FROM SALIDAS WHERE PROGRAMA = ?", "PSAL"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DaLasRutasPedidas()
        {
            using KAcRplan kactus = Conectar();
            Sql(kactus, "INSERT INTO PROGRAMAS VALUES (?, ?)", "PRUTA", "/kactus/pruta.exe");
            // "PNADA" has no row and is expected to map to "", keeping one entry per requested
            // code in the same order.
            kactus.BuscarPathProgramaArreglo(new object[] { "PRUTA", "PNADA" }, "", "A", "ana", out object rutas);
            Assert.Equal(new object[] { "/kactus/pruta.exe", "" }, rutas);
        }

        [Fact]
        public void GenerarRMT_AgregaUnaFilaConLaEmpresaAsignada()
        {
            using KAcRplan kactus = Conectar("rmt");
            kactus.AsignaEmpresa(new object[] { "EMP1" });
            // The result is the number of RMT rows for the session's user; "rmt" is used only
            // here, so it is 1, and DATOS holds the input joined with ';'.
            Assert.Equal(1, kactus.GenerarRMT(new object[] { "a", "b" }));
            Assert.Equal(new object[] { new object[] { "EMP1", "a;b" } }, Sql(kactus, "SELECT EMPRESA, DATOS FROM RMT WHERE USUARIO = 'rmt'"));
        }

        [Fact]
        public void EjecutarSQL_DevuelveLasFilasOElError()
        {
            using KAcRplan kactus = ConTabla(Conectar(), "SQ");
            Assert.Equal(new object[] { new object[] { "Ana" } }, Sql(kactus, "SELECT NOMBRE FROM SQ WHERE ID = ?", 1));
            // A statement SQLite can't parse returns code 1 with SQLite's message instead of
            // throwing.
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "SELEC mal" }, out _, out string error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KAcRplan kactus = Conectar();
            kactus.Dispose();
            // After Dispose, any call is expected to fail as a COMException.
            Assert.Throws<COMException>(() => kactus.Generic(new object[] { "random" }, out _));
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMException()
        {
            using KAcRplan kactus = Conectar();
            // The server raises a FaultException with SQLite's message, and it is expected to
            // arrive as a COMException carrying that text.
            Assert.Contains("no such table: NOEXISTE", Assert.Throws<COMException>(() => kactus.AS_GetParams("NOEXISTE", ref owner)).Message);
        }

        [Fact]
        public void SesionPerdida_SeReconectaDondeElCodigoLoHace()
        {
            using KAcRplan registros = Conectar(), sql = Conectar(), generico = Conectar(), sinServidor = new KAcRplan();
            // The three sessions above are logged in before the stop; sinServidor tries to log in
            // while no server is listening.
            servidor.Detener();
            sinServidor.Set_Appserver(servidor.Direccion, "KAcRplan");
            int login = sinServidor.ProgramLogin(new object[] { "ana" }, out _, out _);
            // A new process starts at the same address with no sessions and a fresh database,
            // where PROGRAMAS is empty, hence the count of 0 below.
            servidor.Iniciar();
            // The login attempted while the server was down is expected to return 1 rather than
            // throw.
            Assert.Equal(1, login);
            object parametros = DBNull.Value;
            // AS_GetRecords and EjecutarSQL are expected to log in again on their own after the
            // restart, while Generic is expected to report the lost session with a message
            // containing "inactividad".
            registros.AS_GetRecords("PROGRAMAS", -1, out int cuenta, 0, "", ref parametros, ref owner);
            Assert.Equal(0, cuenta);
            Assert.Equal(new object[] { new object[] { 7L } }, Sql(sql, "SELECT 7"));
            Assert.Contains("inactividad", Assert.Throws<COMException>(() => generico.Generic(new object[] { "random" }, out _)).Message);
        }
    }
}
