// Sustituto (stand-in) del servidor de aplicaciones KNmLceseWCF de Kactus, que estas maquinas no tienen.
// Uso: mono KNmLceseWCF.exe [puerto]. Atiende net.tcp://localhost:<puerto>/KNmLceseWCF (puerto 8080 por omision)
// con una instancia por sesion y una base SQLite en memoria compartida por todas las sesiones.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Mono.Data.Sqlite;
using KNmLceseBD.ServiceReference;

namespace KNmLceseWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servicio : IKNmLceseWCF
    {
        static readonly SqliteConnection Base = new SqliteConnection("Data Source=:memory:");
        static readonly List<int[]> Procesos = new List<int[]>();
        string usuario, empresa;

        static Servicio() { Base.Open(); }

        public static void Main(string[] args)
        {
            ServiceHost host = Iniciar(args.Length > 0 ? int.Parse(args[0]) : 8080);
            Console.WriteLine("KNmLceseWCF atendiendo en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Iniciar(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(Servicio));
            host.AddServiceEndpoint(typeof(IKNmLceseWCF), new NetTcpBinding(SecurityMode.Transport),
                "net.tcp://localhost:" + puerto + "/KNmLceseWCF");
            host.Open();
            return host;
        }

        // Ejecuta sql con args en sus '?' y devuelve una cadena por fila, sus valores unidos por '|'.
        static List<string> Sql(string sql, object[] args, out int cambios)
        {
            lock (Base)
                try
                {
                    using (SqliteCommand cmd = new SqliteCommand(sql, Base))
                    {
                        foreach (object a in (args ?? new object[0]).Take(sql.Count(c => c == '?')))
                            cmd.Parameters.Add(new SqliteParameter { Value = a });
                        List<string> filas = new List<string>();
                        using (SqliteDataReader r = cmd.ExecuteReader())
                        {
                            while (r.Read())
                                filas.Add(string.Join("|", Enumerable.Range(0, r.FieldCount)
                                    .Select(i => Convert.ToString(r.GetValue(i), CultureInfo.InvariantCulture))));
                            cambios = r.RecordsAffected;
                        }
                        return filas;
                    }
                }
                catch (SqliteException e) { throw new FaultException(e.Message); }
        }

        static List<string> Sql(string sql, params object[] args)
        {
            int cambios;
            return Sql(sql, args, out cambios);
        }

        void Sesion()
        {
            if (usuario == null) throw new FaultException("La sesion no ha ingresado: llame primero a ProgramLogin");
        }

        string Tabla(string proveedor)
        {
            Sesion();
            if (Sql("select name from sqlite_master where type = 'table' and name = ?", proveedor).Count == 0)
                throw new FaultException("Proveedor desconocido: " + proveedor);
            return proveedor;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string u = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            pDataOUT = new object[0];
            pStError = "";
            if (u == "") { pStError = "Usuario no indicado"; return 1; }
            usuario = u;
            pDataOUT = new object[] { u };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN ?? new object[0]).ToArray();
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Sql("create table if not exists salidas (programa, usuario, fecha)");
            Sql("insert into salidas values (?, ?, ?)", pStCodProg, usuario, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            lock (Base)
            {
                Sql("create table if not exists rmt (valores)");
                Sql("insert into rmt values (?)", string.Join("|", pDataIN));
                return int.Parse(Sql("select last_insert_rowid()")[0]);
            }
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pDataOUT = new object[0];
            pStError = "";
            try { pDataOUT = Sql(Convert.ToString(pDataIN[0])).ToArray<object>(); }
            catch (FaultException e) { pStError = e.Message; return 1; }
            return 0;
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Sesion();
            lock (Procesos)
            {
                Procesos.Add(new int[] { 0, pDataIn.Length });
                pDataOut = new object[] { Procesos.Count };
            }
            pStError = "";
            return 0;
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Sesion();
            int n = Convert.ToInt32(pDataIn[0]) - 1;
            pDataOut = new object[0];
            pStError = "";
            lock (Procesos)
            {
                if (n < 0 || n >= Procesos.Count) { pStError = "Proceso desconocido: " + pDataIn[0]; return 1; }
                int[] p = Procesos[n];
                p[0] = Math.Min(p[0] + 1, p[1]);
                pDataOut = new object[] { p[0], p[1] };
            }
            return 0;
        }

        #region Proveedores MIDAS: las tablas de la base
        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join("|", Sql("select name from sqlite_master where type = 'table'"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return string.Join("|", Sql("select name from pragma_table_info(?)", Tabla(ProviderName)));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string tabla = Tabla(ProviderName);
            string sql = string.IsNullOrEmpty(CommandText) ? "select * from " + tabla : CommandText;
            List<string> filas = Sql(sql, Params).Take(Count == -1 ? int.MaxValue : Count).ToList();
            RecsOut = filas.Count;
            return string.Join("\n", filas);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return string.Join("\n", Sql("select * from " + Tabla(ProviderName) + " where rowid = ?", Row));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            string sql = "select * from " + Tabla(ProviderName) + " where rowid in (" + string.Join(", ", Data.Select(d => "?")) + ")";
            return string.Join("\n", Sql(sql, Data));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string tabla = Tabla(ProviderName);
            List<string> errores = new List<string>();
            foreach (string linea in Convert.ToString(Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] valores = linea.Split('|');
                try { Sql("insert into " + tabla + " values (" + string.Join(", ", valores.Select(v => "?")) + ")", valores); }
                catch (FaultException e) { errores.Add(e.Message); }
            }
            ErrorCount = errores.Count;
            return ErrorCount == 0 ? null : string.Join("\n", errores);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Tabla(ProviderName);
            int cambios;
            Sql(CommandText, Params == null ? null : new object[] { Params }, out cambios);
            Params = cambios;
        }
        #endregion
    }
}
