/*
 * Each test gets a free port and a KNmLceseWCF host opened on it, together with a new KNmLcese
 * pointed there, and xUnit's Dispose aborts that host afterwards. Most tests log in through
 * Ingresar and set up data through EjecutarSQL via Sql. The server keeps its SQLite database and
 * its process list in static fields, so these are shared by every test in the run and survive
 * Reiniciar; for that reason the tests use their own table names and check relative values
 * wherever rows accumulate.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmLceseBD.Tests
{
    // Cada prueba llama a KNmLcese como el cliente Delphi, contra el servidor sustituto de stubs/KNmLceseWCF.
    public class KNmLceseTests : IDisposable
    {
        readonly int puerto = PuertoLibre();
        ServiceHost servidor;
        readonly KNmLcese com = new KNmLcese();

        public KNmLceseTests()
        {
            servidor = KNmLceseWCF.Servicio.Iniciar(puerto);
            com.Set_Appserver("localhost:" + puerto, "KNmLceseWCF");
        }

        public void Dispose()
        {
            servidor.Abort();
        }

        /// <summary>
        /// Binding port 0 lets the system pick a free loopback port, which is read and released so
        /// that Iniciar can open it.
        /// </summary>
        static int PuertoLibre()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        void Ingresar()
        {
            object datos;
            string error;
            Assert.Equal(0, com.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
        }

        object[] Sql(string sql)
        {
            object datos;
            string error;
            Assert.Equal(0, com.EjecutarSQL(new object[] { sql }, out datos, out error));
            // Rows come back as strings with their values joined by '|', as the server's Sql
            // builds them; a nonzero return code fails the test at this point.
            return (object[])datos;
        }

        void Reiniciar()
        {
            // Aborting the host and reopening it on the same port ends the WCF sessions but keeps
            // the data, since the server's SQLite connection is static.
            servidor.Abort();
            servidor = KNmLceseWCF.Servicio.Iniciar(puerto);
        }

        [Fact]
        public void ProgramLogin_AceptaYRechaza()
        {
            object datos;
            string error;
            // An empty user name is refused with code 1 and a message, while a non-empty one
            // returns 0 and is echoed as the only output value.
            Assert.Equal(1, com.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
            Assert.Equal("Usuario no indicado", error);
            Assert.Equal(0, com.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
        }
    
        [Fact]
        public void SinIngresar_LanzaComExceptionConElTextoDelServidor()
        {
            object datos;
            // A new KNmLcese has not logged in, so the server's fault text is expected to reach
            // the caller unchanged as the COMException message.
            COMException e = Assert.Throws<COMException>(() => com.Generic(new object[] { "x" }, out datos));
            Assert.Equal("La sesion no ha ingresado: llame primero a ProgramLogin", e.Message);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Ingresar();
            // The server runs in this process on the same clock, so a one-minute window either
            // side is enough.
            Assert.InRange(com.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Generic_DevuelveUsuarioEmpresaYDatos()
        {
            Ingresar();
            com.AsignaEmpresa(new object[] { "E01" });
            object datos;
            Assert.Equal(0, com.Generic(new object[] { "a", 2 }, out datos));
            Assert.Equal(new object[] { "ana", "E01", "a", 2 }, datos);
            // DBNull.Value as input is expected to give the user and the company followed by one
            // empty string.
            Assert.Equal(0, com.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "ana", "E01", "" }, datos);
        }

        [Fact]
        public void EjecutarSQL_EjecutaYDevuelveFilasOElError()
        {
            Ingresar();
            Sql("create table cargos (codigo, nombre)");
            Sql("insert into cargos values (1, 'jefe'), (2, 'analista')");
            Assert.Equal(new object[] { "1|jefe", "2|analista" }, Sql("select * from cargos"));
            object datos;
            string error;
            Assert.Equal(1, com.EjecutarSQL(new object[] { "selec 1" }, out datos, out error));
            // A malformed statement does not throw: the call returns 1 and the SQLite message
            // comes back in error.
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void ActualizarSalidasYBuscarPathProgramaArreglo()
        {
            Ingresar();
            com.ActualizarSalidas("KNmLcese");
            // Contains is used because salidas lives in the shared database and could hold other
            // rows.
            Assert.Contains("KNmLcese|ana", Sql("select programa, usuario from salidas"));
            object datos;
            com.BuscarPathProgramaArreglo(new object[] { "KNmLcese", "KNmNomin" }, "/p", "A", "ana", out datos);
            Assert.Equal(new object[] { "KNmLcese.exe /p", "KNmNomin.exe /p" }, datos);
        }

        [Fact]
        public void GenerarRMT_DevuelveElNumeroDeLaFilaNueva()
        {
            Ingresar();
            int n = com.GenerarRMT(new object[] { "a", 1 });
            // Rowids in rmt keep growing across the run, so only the step of one between two calls
            // is checked.
            Assert.Equal(n + 1, com.GenerarRMT(new object[] { "b", 2 }));
        }

        [Fact]
        public void ProcesarYProgreso_AvanzanHastaElFin()
        {
            Ingresar();
            object datos;
            string error;
            Assert.Equal(0, com.Procesar(new object[] { "a", "b" }, out datos, out error));
            object[] proceso = (object[])datos;
            // The process has two items, and each Progreso call advances it by one, capped at the
            // total, so three calls give 1, 2, 2.
            foreach (int hechos in new[] { 1, 2, 2 })
            {
                Assert.Equal(0, com.Progreso(proceso, out datos, out error));
                Assert.Equal(new object[] { hechos, 2 }, datos);
            }
            // Process ids start at 1, so -1 is out of range, and the message repeats the id as it
            // was given.
            Assert.Equal(1, com.Progreso(new object[] { -1 }, out datos, out error));
            Assert.Equal("Proceso desconocido: -1", error);
        }

        [Fact]
        public void Midas_ProveedoresSobreUnaTabla()
        {
            Ingresar();
            Sql("create table personas (codigo, nombre)");
            object dueno = "d";
            int cuenta;
            // With no errors the server returns null, which is expected here as DBNull.Value, with
            // zero errors and the owner data unchanged.
            Assert.Equal(DBNull.Value, com.AS_ApplyUpdates("personas", "1|ana\n2|luis", -1, out cuenta, ref dueno));
            Assert.Equal(0, cuenta);
            Assert.Equal("d", dueno);
            Assert.Contains("personas", ((string)com.AS_GetProviderNames()).Split('|'));
            Assert.Equal("codigo|nombre", com.AS_GetParams("personas", ref dueno));
            object parametros = DBNull.Value;
            // Count 1 keeps only the first row; Count -1 below returns all rows, and a null or
            // empty CommandText selects the whole table.
            Assert.Equal("1|ana", com.AS_GetRecords("personas", 1, out cuenta, 0, null, ref parametros, ref dueno));
            Assert.Equal(1, cuenta);
            parametros = DBNull.Value;
            Assert.Equal("1|ana\n2|luis", com.AS_GetRecords("personas", -1, out cuenta, 0, "", ref parametros, ref dueno));
            parametros = new object[] { "2" };
            // The single parameter fills the '?', so only the name column of code 2 comes back.
            Assert.Equal("luis", com.AS_GetRecords("personas", -1, out cuenta, 0, "select nombre from personas where codigo = ?", ref parametros, ref dueno));
            // Row 2 is a rowid, and the rows were inserted in order, so it is luis.
            Assert.Equal("2|luis", com.AS_RowRequest("personas", 2, 0, ref dueno));
            Assert.Equal("1|ana\n2|luis", com.AS_DataRequest("personas", new object[] { 1, 2 }));
            object cambios = "luis";
            com.AS_Execute("personas", "delete from personas where nombre = ?", ref cambios, ref dueno);
            // The parameter passed in as "luis" comes back replaced by the number of rows the
            // delete changed.
            Assert.Equal(1, cambios);
            // An unknown table name is refused by the server and surfaces as a COMException
            // carrying its text.
            COMException e = Assert.Throws<COMException>(() => com.AS_GetParams("nadie", ref dueno));
            Assert.Equal("Proveedor desconocido: nadie", e.Message);
        }

        [Fact]
        public void Reconexion_IngresaDeNuevoConElPrimerIngreso()
        {
            Ingresar();
            Sql("create table turnos (codigo)");
            Reiniciar();
            // The restart drops the server session, yet this call must still succeed without a new
            // Ingresar.
            Assert.Equal(new object[] { "1" }, Sql("select 1"));
            Reiniciar();
            int cuenta;
            object parametros = DBNull.Value, dueno = null, datos;
            // turnos survives both restarts because the database is static, and it is empty, so no
            // records come back.
            Assert.Equal("", com.AS_GetRecords("turnos", -1, out cuenta, 0, "", ref parametros, ref dueno));
            Assert.Equal(0, com.Generic(new object[0], out datos));
            // The user from the first login is still the session's user after the reconnection.
            Assert.Equal("ana", ((object[])datos)[0]);
            Reiniciar();
            // After a third restart the call is expected to fail, with its message ending in the
            // inactivity text.
            COMException e = Assert.Throws<COMException>(() => com.Generic(new object[0], out datos));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Ingresar();
            com.Dispose();
            // Once the object is disposed, any further call must fail with a COMException.
            Assert.Throws<COMException>(() => com.BuscarFechaServidor());
        }
    }
}
