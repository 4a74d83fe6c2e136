/*
 * Wraps a WCF service channel in a COM-visible class, so COM clients can call the service's
 * data-provider and application operations as ordinary methods. Set_Appserver must run first: it
 * records the host and port and builds the channel that the service methods forward to.
 * ProgramLogin keeps its input. InicializaServer replays Set_Appserver and that login when a
 * method recovers from a broken connection, so the last host, port and login input are state
 * shared across calls. Each forwarding method turns failures into COMException, but the methods
 * differ in whether they reconnect, retry or only report.
 */
namespace KFdSoproBD
{
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using KactusDiscovery;

    /// <summary>
    /// The class is registered for COM under the ProgId and GUID shown. AutoDual builds one class
    /// interface from all public members, so the AS_ methods of Midas.IAppServer and the IKFdSopro
    /// methods are reachable through it. Clients registered against this GUID depend on it staying
    /// the same.
    /// </summary>
    [ComVisible(true), Guid("BA9BE082-A906-4C05-A182-1FE3E1EED0AC"), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KFdSoproBD.KFdSopro")]
    public class KFdSopro : IKFdSopro, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The channel is null until Set_Appserver runs. Before that, a service call fails with a
        /// NullReferenceException, which the general catch wraps in a COMException.
        /// </summary>
        ServiceReference.IKFdSoproWCF com;
        /// <summary>
        /// This holds the last login input. InicializaServer replays it after a reconnect. It is
        /// set even when that login fails.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// This receives the output of a replayed login. Nothing else reads it.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// This holds the error text of a replayed login. It is thrown as the COMException message
        /// when that login returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// The last host and port, kept so InicializaServer can rebuild the channel without the
        /// caller supplying them again.
        /// </summary>
        string g_host;
        string g_port;
        /// <summary>
        /// This user-facing inactivity text is appended to the exception type name for timeouts,
        /// and in some methods for connection errors.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// The constructor does no setup, so a new instance cannot reach the service until
        /// Set_Appserver is called.
        /// </summary>
        public KFdSopro()
        {
        }

        /// <summary>
        /// Each call forwards to the WCF channel. Service faults become COMException with the fault
        /// text, a broken connection or a timeout triggers one reconnect and login, a broken connection
        /// is followed by one retry, and any other error becomes COMException with the type name and message.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object x;
                x = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value, so COM callers receive a null value rather
                // than an empty one.
                if (x == null)
                    return System.DBNull.Value;
                else
                    return x;
            }
            catch (FaultException fex)
            {
                // Faults raised by the service keep only their message, without the exception type
                // name used in the other branches.
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect first: Set_Appserver builds a new channel from the last host and port,
                // then ProgramLogin is sent again with the last login input, so the single retry
                // below runs on a fresh session. If that login returns 1, its error text is thrown
                // as a COMException instead of retrying.
                InicializaServer();
                // This retry runs inside a catch clause, so an exception it throws is not caught
                // by the sibling catches below. It reaches the caller unwrapped.
                object x;
                x = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (x == null)
                    return System.DBNull.Value;
                else
                    return x;
            }
            catch (TimeoutException tex)
            {
                // A timeout gets the same reconnect as a broken connection here, but the batch is not
                // sent again, as the service may already have applied it: the inactivity message is reported.
                InicializaServer();
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Reads records through the channel. Unlike AS_ApplyUpdates, it reconnects and resends
        /// after a timeout as well as after a broken connection, because the request is repeated as
        /// a read.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            // DBNull becomes "" and is then wrapped below. For example, DBNull is sent as { "" }.
            if (Params is System.DBNull)
                Params = "";

            object[] matriz;

            // The service contract takes an object array. An array is passed as it is, and any
            // other value is wrapped as a single element. For example, 5 becomes { 5 } and null
            // becomes { null }.
            if ((Params is object[]) && !(Params is System.DBNull))
                matriz = (object[])Params;
            else
            {
                matriz = new object[1];
                matriz[0] = Params;
            }

            try
            {
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref matriz, ref OwnerData);
                // Params always comes back as an empty string. Whatever the service writes into
                // matriz is not copied back to the caller.
                Params = "";
                return obj;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The retries in both catch clauses reuse the same matriz. An exception thrown
                // here leaves the method unwrapped.
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref matriz, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref matriz, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data that is not DBNull is cast to an object array before the try. Any other type
        /// therefore escapes as an InvalidCastException rather than a COMException. DBNull is sent
        /// as { "" }.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] matriz;
            if (!(Data is System.DBNull))
                matriz = (object[])Data;
            else
            {
                matriz = new object[1];
                matriz[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, matriz);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Only a broken connection is retried. A timeout here is reported without
                // reconnecting.
                return com.AS_DataRequest(ProviderName, matriz);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Like AS_DataRequest, this retries once after a broken connection, and after a timeout it
        /// only reports.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This uses the same pattern: one reconnect and retry after a broken connection, and a
        /// report with no reconnect on timeout.
        /// </summary>
        public Object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This uses the same pattern as AS_GetParams. OwnerData travels both ways by reference.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Nothing is retried. A broken connection is reported with its own message instead of the
        /// inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Logs in on the current channel. The return value is passed through from the service.
        /// InicializaServer treats 1 as a failed login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast and the call, so a later reconnect replays
                // it even if this attempt fails.
                g_data_in = p_data_in;
                // A value that is not an object array throws an InvalidCastException here. The
                // general catch turns it into a COMException carrying only the message.
                object[] pDataIN = (object[])p_data_in;

                object[] pDataOUT;
                int iInt = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return iInt;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // Connection and timeout errors do not throw here. The method returns 0, sets
                // p_data_out to the boxed integer 0 and puts the exception message in p_txtError.
                // During a replayed login, InicializaServer therefore does not throw on these
                // errors.
                p_data_out = 0;
                p_txtError = cex.Message;
                return 0;
            }
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// This forwards an object array to the service and returns its status and output. It never
        /// reconnects, and it reports both connection errors and timeouts with the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] matriz;
            // DBNull is sent as { "" }. Any other value is cast outside the try, so a non-array
            // escapes as an InvalidCastException.
            if (pDataIN is System.DBNull)
            {
                matriz = new object[1];
                matriz[0] = "";
            }
            else
                matriz = (object[])pDataIN;
            try
            {
                Object[] arrDataOUT;
                int iInt = com.Generic(matriz, out arrDataOUT);
                pDataOUT = arrDataOUT;
                return iInt;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This and the methods that follow, except EjecutarSQL, only translate errors into
        /// COMException and never reconnect. Their messages separate the type name and the text
        /// with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // This cast sits inside the try. A non-array argument therefore surfaces as a
                // COMException naming InvalidCastException.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] arrDataOUT;

                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrDataOUT);
                pDataOUT = arrDataOUT;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arrDataIN = (object[])pDataIN;
                return com.GenerarRMT(arrDataIN);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrDataIN = (object[])pDataIN;
                com.AsignaEmpresa(arrDataIN);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the service's statement operation with the same object-array in and out pattern as
        /// Localiza, but with the recovery described below.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrDataIN = (object[])pDataIN;
                object[] arrDataOUT;
                int iInt = com.EjecutarSQL(arrDataIN, out arrDataOUT, out pStError);
                pDataOUT = arrDataOUT;
                return iInt;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // EjecutarSQL retries after connection errors. After a timeout it reconnects but does not
                // run the statement again, as the service may already have run it.
                InicializaServer();
                // The input is cast again because the arrDataIN from the try block is out of scope
                // in this catch.
                object[] arrDataIN = (object[])pDataIN;
                object[] arrDataOUT;
                int iInt = com.EjecutarSQL(arrDataIN, out arrDataOUT, out pStError);
                pDataOUT = arrDataOUT;
                return iInt;
            }
            catch (TimeoutException tex)
            {
                InicializaServer();
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// No recovery is attempted. Any failure, including a broken connection, ends in a
        /// COMException.
        /// </summary>
        public int Localiza(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] arrDataIN = (object[])pDataIn;
                object[] arrDataOUT;
                int iInt = com.Localiza(arrDataIN, out arrDataOUT, out pStError);
                pDataOut = arrDataOUT;
                return iInt;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The order matters: the channel is rebuilt before the login is replayed on it. The
        /// service contract requires sessions, so a new channel carries no login. Only a return of
        /// 1 throws. A COMException thrown here escapes the caller's catch clause as it is.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            // Host and port are stored before the channel is built. If building it throws, they
            // already hold the new values and com still holds the old channel.
            g_host = valueA;
            g_port = valueB;
            // Replaces the channel; the previous one, if any, is aborted so its connection is released.
            ServiceReference.IKFdSoproWCF anterior = com;
            // The new channel is assigned before the old one is aborted, so com never points at an
            // aborted channel.
            com = new ServiceWrapper<ServiceReference.IKFdSoproWCF>(valueA, valueB).Channel;
            if (anterior != null)
                ((IClientChannel)anterior).Abort();
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (this.com != null)
            {
                IClientChannel channel = (IClientChannel)this.com;
                // Calling Close on a faulted WCF channel throws, so a faulted channel is aborted
                // instead. A channel in any other state is closed gracefully.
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

    /// <summary>
    /// This is the COM interface for the application-specific members. The AS_ members come from
    /// Midas.IAppServer instead. Its GUID is fixed for registered clients.
    /// </summary>
    [ComVisible(true), Guid("1A4B6157-02E4-40DF-83D2-03FA1547E029")]
    public interface IKFdSopro
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Localiza(object pDataIn, out object pDataOut, out string pStError);
    }
}
