/*
 * Exposes a remote WCF service to COM clients: KNmLcese takes variant-style object arguments,
 * casts them to the object[] shapes the service contract expects, forwards each call over the
 * channel held in com, and turns WCF errors into COMException. Set_Appserver must run first
 * because it builds that channel, and every other method goes through it. ProgramLogin saves its
 * input in g_data_in, and InicializaServer replays Set_Appserver and ProgramLogin with the saved
 * server, service and login data, so several methods can reconnect and retry once after a
 * communication or timeout failure. Dispose closes the channel, or aborts it if it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using KactusDiscovery;

namespace KNmLceseBD
{
    /// <summary>
    /// COM contract the clients bind to; arguments are typed object so arrays arrive as variants,
    /// and the class casts them to object[] before calling the service.
    /// </summary>
    [ComVisible(true), Guid("6A797097-9773-403F-B851-1AF975309EBD")]
    public interface IKNmLcese
    {
                /// <summary>
                /// Must be called before any other member, since it creates the channel every call
                /// goes through.
                /// </summary>
                void Set_Appserver(string pStServidor, string pStServicio);
                /// <summary>
                /// Returns the service's login code; InicializaServer treats 1 as a failed login.
                /// </summary>
                int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
                int Generic(object pDataIN, out object pDataOUT);
                DateTime BuscarFechaServidor();
                void ActualizarSalidas(string pStCodProg);
                void BuscarPathProgramaArreglo(
                        object pArrPrograma,
                        string pStParams,
                        string pStTipUsua,
                        string pStCodUsua,
                        out object pDataOUT);
                int GenerarRMT(object pDataIN);
                void AsignaEmpresa(object pDataIN);
                int EjecutarSQL(
                        object pDataIN,
                        out object pDataOUT,
                        out String pStError);
                int Progreso(object pDataIn, out object pDataOut, out String pStError);
        int Procesar(object pDataIn, out object pDataOut, out String pStError);
    }

    /// <summary>
    /// ProgId and Guid identify the class to COM; AutoDual exposes its public members, including
    /// the AS_ methods that implement Midas.IAppServer, through a dual class interface.
    /// </summary>
    [ComVisible(true), Guid("C574FACC-0E69-42CE-BCEC-D28F1131BBFA"), ProgId("KNmLceseBD.KNmLcese"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmLcese : IKNmLcese, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Fixed text appended after the exception type name when a communication or timeout
        /// failure is reported instead of retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Set by Set_Appserver and null until then, so a call made earlier hits a
        /// NullReferenceException inside the try, which the general catch wraps as a COMException.
        /// </summary>
        private ServiceReference.IKNmLceseWCF com = null;

        /// <summary>
        /// Input of the last ProgramLogin call, replayed by InicializaServer on reconnect;
        /// g_data_out and g_Txterror only receive the outputs of that replayed login.
        /// </summary>
        private object g_data_in = null;
        private object g_data_out = null;
        private String g_Txterror = null;

        /// <summary>
        /// Server and service names saved by Set_Appserver so InicializaServer can rebuild the
        /// channel with the same endpoint.
        /// </summary>
        private String g_servidor = null;
        private String g_servicio = null;

        /// <summary>
        /// Rebuilds the channel and logs in again with the saved data. A result of 1 throws a
        /// COMException carrying the server's error text; any other result, including the 0 that
        /// ProgramLogin returns when its own call hits a communication or timeout error, lets the
        /// caller go on to its retry.
        /// </summary>
        private void InicializaServer() {
            Set_Appserver(g_servidor, g_servicio);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        #region Interface Midas
        /// <summary>
        /// A null result is returned as DBNull.Value, so the COM caller receives a Null variant
        /// rather than an empty one.
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData)
        {
            try
            {
                object pr_out = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (pr_out == null) return DBNull.Value;
                return pr_out;
            }
            catch (FaultException fe)
            {
                // FaultException derives from CommunicationException, so this clause has to stay
                // ahead of that one; a fault sent by the service is passed on with its message and
                // never causes a reconnect.
                throw new COMException(fe.Message);

            }
            catch (CommunicationException ce)
            {
                // A dropped connection or a timeout gets exactly one retry on a fresh channel. An
                // exception from the retry leaves this catch block unwrapped, because sibling
                // catch clauses do not handle exceptions raised inside a catch.
                InicializaServer();
                object pr_out = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (pr_out == null) return DBNull.Value;
                return pr_out;
            }
            catch (TimeoutException te)
            {
                InicializaServer();
                object pr_out = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (pr_out == null) return DBNull.Value;
                return pr_out;
            }
            catch (Exception e)
            {
                // Any other error carries its full type name directly followed by its message,
                // with no separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_GetRecords(string ProviderName, int Count,
        out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command is sent as an empty string.
            if (CommandText == null) CommandText = "";
            // A DBNull Params becomes "" and, not being an array, is then wrapped as the single
            // element of Par: DBNull gives {""}, the integer 5 gives {5}, and an object[] is
            // passed through as it is.
            if (Params is DBNull) Params = "";
            object[] Par;
            if (Params is object[] && !(Params is DBNull))
            {
                Par = (object[])Params;
            }
            else
            {
                Par = new object[1];
                Par[0] = Params;
            }

            try
            {
                Object resulpar = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Par, ref OwnerData);
                // Params is reset to "" after the call, so whatever the service writes back into
                // Par is not returned to the COM caller.
                Params = "";
                return resulpar;

            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                Object resulpar = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Par, ref OwnerData);
                Params = "";
                return resulpar;
            }
            catch (TimeoutException te)
            {
                InicializaServer();
                Object resulpar = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Par, ref OwnerData);
                Params = "";
                return resulpar;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data that is not DBNull is cast to object[]; this runs before the try, so a value of
        /// another type raises an InvalidCastException that none of the catches below wrap. DBNull
        /// is sent as {""}.
        /// </summary>
        public Object AS_DataRequest(String ProviderName, Object Data)
        {
            object[] Par;
            if (!(Data is DBNull))
            {
                Par = (object[])Data;
            }
            else
            {
                Par = new object[1];
                Par[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, Par);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Only a communication failure is retried here; a timeout is reported with Message
                // instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Par);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same error policy as AS_DataRequest: one reconnect and retry for a communication
        /// failure, a COMException carrying Message for a timeout.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Follows the AS_DataRequest error policy; OwnerData is passed by reference, so the
        /// service's updated value reaches the caller.
        /// </summary>
        public Object AS_GetParams(string ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Follows the AS_DataRequest error policy, retrying once only on a communication failure.
        /// </summary>
        public Object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never reconnects: a communication failure is passed on with its own message and a
        /// timeout gets Message appended.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Saves both names for later reconnects, then replaces com with the Channel of a new
        /// ServiceWrapper built from them; any channel previously held in com is simply replaced.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            g_servidor = pStServidor;
            g_servicio = pStServicio;
            ServiceWrapper<ServiceReference.IKNmLceseWCF> service = new ServiceWrapper<ServiceReference.IKNmLceseWCF>(pStServidor, pStServicio);
            com = service.Channel;
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so even input that fails to log in becomes
                // the data replayed by later reconnects.
                g_data_in = p_data_in;
                // p_data_in must be an object[] or null; any other type raises
                // InvalidCastException, which the last catch wraps in a COMException carrying only
                // its message.
                object[] data_in = (object[])p_data_in;
                object[] data_out;
                int ret = com.ProgramLogin(data_in, out data_out, out p_txtError); p_data_out = data_out;
                return ret;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Communication and timeout failures do not throw: the caller gets 0, a boxed
                // integer 0 in p_data_out and the exception text in p_txtError.
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception e) { throw new COMException(e.Message); }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data_in;
            // DBNull is sent as {""}; the cast of anything else happens outside the try, so a
            // wrong type is not wrapped as a COMException.
            if (pDataIN is DBNull) { data_in = new object[1]; data_in[0] = ""; }
            else { data_in = (object[])pDataIN; }
            try
            {
                object[] data_out;
                int ret = com.Generic(data_in, out data_out); pDataOUT = data_out;
                return ret;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Generic never reconnects; both kinds of connection failure yield the exception
                // type name followed directly by Message.
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + Message);
            }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }

        /// <summary>
        /// No retry here; connection failures are reported as the type name, two spaces, then
        /// Message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        /// <summary>
        /// Uses the same no-retry error mapping as BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pDataOUT is only assigned once the service call succeeds; every failure leaves through a
        /// COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(
            object pArrPrograma,
            string pStParams,
            string pStTipUsua,
            string pStCodUsua,
            out object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object[] or null; a wrong type is caught by the general
                // clause and wrapped with its type name.
                object[] data_in = (object[])pArrPrograma;
                object[] data_out;
                com.BuscarPathProgramaArreglo(data_in, pStParams, pStTipUsua, pStCodUsua, out data_out); pDataOUT = data_out;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; no reconnect on connection failures.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;
                return com.GenerarRMT(data_in);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        /// <summary>
        /// Same argument cast and no-retry error mapping as GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;
                com.AsignaEmpresa(data_in);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new System.Runtime.InteropServices.COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        /// <summary>
        /// Like AS_ApplyUpdates, retries once after reconnecting on both communication failures and
        /// timeouts.
        /// </summary>
        public int EjecutarSQL(
             object pDataIN,
             out object pDataOUT,
             out String pStError)
        {
            try
            {
                object[] data_in = (object[])pDataIN;
                object[] data_out;
                int ret = com.EjecutarSQL(data_in, out data_out, out pStError); pDataOUT = data_out;
                return ret;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                // The cast is repeated because data_in declared inside the try block is out of
                // scope in the catch.
                object[] data_in = (object[])pDataIN;
                object[] data_out;
                int ret = com.EjecutarSQL(data_in, out data_out, out pStError); pDataOUT = data_out;
                return ret;
            }
            catch (TimeoutException te)
            {
                InicializaServer();
                object[] data_in = (object[])pDataIN;
                object[] data_out;
                int ret = com.EjecutarSQL(data_in, out data_out, out pStError); pDataOUT = data_out;
                return ret;
            }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        /// <summary>
        /// Same retry pattern as EjecutarSQL: one reconnect and retry for communication failures
        /// and timeouts.
        /// </summary>
        public int Progreso(object pDataIn, out object pDataOut, out String pStError)
        {
            try
            {
                object[] data_in = (object[])pDataIn;
                object[] data_out;
                int ret = com.Progreso(data_in, out data_out, out pStError); pDataOut = data_out;
                return ret;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                object[] data_in = (object[])pDataIn;
                object[] data_out;
                int ret = com.Progreso(data_in, out data_out, out pStError); pDataOut = data_out;
                return ret;
            }
            catch (TimeoutException te)
            {
                InicializaServer();
                object[] data_in = (object[])pDataIn;
                object[] data_out;
                int ret = com.Progreso(data_in, out data_out, out pStError); pDataOut = data_out;
                return ret;
            }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        /// <summary>
        /// Reports connection failures like ProgramLogin instead of retrying or throwing.
        /// </summary>
        public int Procesar(object pDataIn, out object pDataOut, out String pStError)
        {
            try
            {
                object[] data_in = (object[])pDataIn;
                object[] data_out;
                int ret = com.Procesar(data_in, out data_out, out pStError); pDataOut = data_out;
                return ret;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // The caller receives 0, a boxed integer 0 in pDataOut and the exception text in
                // pStError.
                pDataOut = 0;
                pStError = ce.Message;
                return 0;
            }
            catch (TimeoutException te)
            {
                pDataOut = 0;
                pStError = te.Message;
                return 0;
            }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }

        #region eventos

        private void OnChannelFaulted(object sender, EventArgs e)
        {


        }

        #endregion eventos



        /// <summary>
        /// Releases the channel built by the last Set_Appserver call; nothing happens if
        /// Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // The channel object in com is cast to IClientChannel to reach its state and its
                // Close and Abort methods.
                IClientChannel channel = (IClientChannel)com;
                // A faulted channel is aborted because calling Close on a faulted WCF channel
                // throws; a channel in any other state is closed normally.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
    }
}
