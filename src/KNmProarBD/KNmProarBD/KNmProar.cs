/*
 * Bridges COM clients to a remote WCF application service: each public method forwards its
 * arguments over the channel held in com, turns COM variants such as DBNull or single values into
 * the object arrays the contract expects, and rethrows service errors as COMException.
 * Set_Appserver must run first and ProgramLogin next, since they store the endpoint and login data
 * that InicializaServer replays to rebuild the channel and log in again. Some methods retry once
 * after such a reconnect on communication or timeout errors, some on communication errors only,
 * and the rest report failures directly; Dispose closes or aborts the channel.
 */
using KactusDiscovery;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmProarBD.ServiceReference;

namespace KNmProarBD
{
    /// <summary>
    /// AutoDual exposes the public members of the class itself to COM alongside IKNmProar, and
    /// ProgId lets COM clients create it by the name KNmProarBD.KNmProar.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("052198EC-E47A-4375-8787-93443212502A")]
    [ProgId("KNmProarBD.KNmProar")]
    [ComVisible(true)]
    public class KNmProar :Midas.IAppServer, IKNmProar, IDisposable
    {
        /// <summary>
        /// Channel to the remote service; null until Set_Appserver runs, so a call made before that
        /// fails inside its try block and reaches the caller as a COMException naming
        /// System.NullReferenceException.
        /// </summary>
        IAppServerService com;
        /// <summary>
        /// Fixed text saying the inactivity time was exceeded and the user must log in again,
        /// appended to the exception type name when an error is reported instead of retried.
        /// </summary>
        string Message="El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input kept by ProgramLogin so InicializaServer can log in again with the same data
        /// after a reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the outputs of the replayed login; only g_Txterror is read, as the message of
        /// the exception thrown when the re-login fails.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values kept by Set_Appserver for InicializaServer to rebuild the channel.
        /// </summary>
        private string g_serverAddress, g_serviceName;
        

        #region Midas.IAppserver Members
        /// <summary>
        /// COM creates instances through this parameterless constructor; com stays null until
        /// Set_Appserver is called.
        /// </summary>
        public KNmProar()
        {
         
        }

        /// <summary>
        /// Rebuilds the channel from the stored endpoint and repeats the last login so the retrying
        /// callers can use com again; it needs an earlier Set_Appserver and ProgramLogin, and since
        /// ProgramLogin turns communication and timeout errors into a return of 1, a failed
        /// reconnect surfaces here as a COMException carrying that error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_serverAddress, g_serviceName);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Returns DBNull.Value in place of a null result, so the COM caller gets a Null variant
        /// instead of an Empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta,
int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object obj_return = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj_return == null) return DBNull.Value;
                return obj_return;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so its catch must come
                // before that one; service faults are therefore reported rather than retried.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the call once; this retry runs outside the try, so a
                // second failure propagates with its original exception type instead of a
                // COMException.
                InicializaServer();
                object obj_return2 = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj_return2 == null) return DBNull.Value;
                return obj_return2;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object obj_return2 = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj_return2 == null) return DBNull.Value;
                return obj_return2;
            }
            catch (System.Exception ex)
            {
                // Type name and message are joined with no separator, so the text reads as the
                // full type name followed directly by the message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }//#ApplyUpdates

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut,
int Options, string CommandText, ref object /*Variant*/Params, ref object OwnerData)
        {
            // Normalizes the COM inputs: a null CommandText and a DBNull Params both become empty
            // strings, and any non-array Params is wrapped, so Params = 5 is sent as {5} and
            // DBNull as {""}, while an object[] passes through unchanged.
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] Params1;
            if ((Params is object[]) && !(Params is DBNull))
                Params1 = (object[])Params;
            else
                Params1 = new object[] { Params };
            try
            {
                // Params1 goes by reference, but whatever the service writes back is dropped,
                // because Params is reset to an empty string after each successful call.
                object obj_ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params1, ref OwnerData);
                Params = "";
                return obj_ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object obj_ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params1, ref OwnerData);
                Params = "";
                return obj_ret;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object obj_ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params1, ref OwnerData);
                Params = "";
                return obj_ret;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Data1;
            // The cast runs before the try, so a Data value that is neither DBNull nor an object[]
            // raises InvalidCastException unwrapped; DBNull is sent as {""}.
            if (!(Data is DBNull))
                Data1 = (object[])Data;
            else
                Data1 = new object[] { "" };
            try
            {
                return com.AS_DataRequest(ProviderName, Data1);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch(CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Data1);
            }
            catch(TimeoutException e1c)
            {
                throw new COMException(e1c.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }//*AS_DataRequest

        /// <summary>
        /// Same pattern as AS_DataRequest: one reconnect and retry on communication errors, the
        /// re-login message on timeouts.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch(CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e1c)
            {
                throw new COMException(e1c.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }//*AS_GetProviderNames

        /// <summary>
        /// Retries once after reconnecting on communication errors only.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e1c)
            {
                throw new COMException(e1c.GetType().FullName + Message);
            }catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }//*AS_GetParams

        /// <summary>
        /// Retries once after reconnecting on communication errors only.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e1c)
            {
                throw new COMException(e1c.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }//*AS_RowRequest

        /// <summary>
        /// No error here leads to a reconnect; a communication error is passed on with its own
        /// message and a timeout with the re-login message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object /*Variant*/Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e1c)
            {
                throw new COMException(e1c.Message);
            }
            catch (TimeoutException e1c)
            {
                throw new COMException(e1c.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }//*AS_Execute

        #endregion

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast so InicializaServer can replay it; a non-array value then
                // fails the cast inside the try and is reported as a COMException carrying only
                // its message.
                g_data_in = p_data_in;
                object[] data_in = (object[])p_data_in;
                object[] data_out;
                int ret = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e1c)
            {
                // Communication and timeout errors become a return of 1 with p_data_out set to a
                // boxed 0 and the error text, which InicializaServer treats as a failed login;
                // service faults still throw.
                p_data_out = 0;
                p_txtError = e1c.Message;
                return 1;
            }
            catch (TimeoutException e1cte)
            {
                p_data_out = 0;
                p_txtError = e1cte.Message;
                return 1;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }//*ProgramLogin

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data_in;
            // DBNull is sent as {""}; the cast runs outside the try, so any other non-array input
            // raises InvalidCastException unwrapped.
            if (pDataIN is DBNull)
                data_in = new object[] { "" };
            else
                data_in = (object[])pDataIN;
            try
            {
                object[] data_out;
                int ret = com.Generic(data_in, out data_out);
                pDataOUT = data_out;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e1c)
            {
                // Communication errors are not retried here; they and timeouts both report the
                // type name followed by the re-login message.
                throw new COMException(e1c.GetType().FullName + Message);
            }
            catch (TimeoutException e1c)
            {
                throw new COMException(e1c.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }//*Generic

        /// <summary>
        /// Stores the endpoint for later reconnects and replaces the channel; the contract requires
        /// a session, and InicializaServer logs in again right after calling this.
        /// </summary>
        public void Set_Appserver(string serverAddress, string serviceName)
        {
            g_serverAddress = serverAddress;
            g_serviceName = serviceName;
            com = new ServiceWrapper<IAppServerService>(serverAddress, serviceName).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// This method and the following ones up to AsignaEmpresa never reconnect; their error
        /// texts join the type name and message with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e1c)
            {
                throw new COMException(e1c.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e1c)
            {
                throw new COMException(e1c.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e1c)
            {
                throw new COMException(e1c.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e1c)
            {
                throw new COMException(e1c.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array pArrPrograma is reported as a
                // COMException naming System.InvalidCastException.
                object[] arr = (object[])pArrPrograma;
                object[] data_out;

                com.BuscarPathProgramaArreglo(arr, pStParams, pStTipUsua, pStCodUsua, out data_out);

                pDataOUT = data_out;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e1c)
            {
                throw new COMException(e1c.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e1c)
            {
                throw new COMException(e1c.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }//*BuscarPathProgramaArreglo

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;

                return com.GenerarRMT(data_in);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e1c)
            {
                throw new COMException(e1c.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e1c)
            {
                throw new COMException(e1c.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }//*GenerarRMT

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;

                com.AsignaEmpresa(data_in);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e1c)
            {
                throw new COMException(e1c.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e1c)
            {
                throw new COMException(e1c.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }//*AsignaEmpresa

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] data_in = (object[])pDataIN;

                object[] data_out;

                int ret = com.EjecutarSQL(data_in, out data_out, out pStError);

                pDataOUT = data_out;

                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the call once, recasting pDataIN; as in AS_ApplyUpdates,
                // a failure of this retry leaves the method without being wrapped in a
                // COMException.
                InicializaServer();
                object[] data_in = (object[])pDataIN;

                object[] data_out;

                int ret = com.EjecutarSQL(data_in, out data_out, out pStError);

                pDataOUT = data_out;

                return ret;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] data_in = (object[])pDataIN;

                object[] data_out;

                int ret = com.EjecutarSQL(data_in, out data_out, out pStError);

                pDataOUT = data_out;

                return ret;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void Dispose()
        {
            
            if (com  != null)
            {
                // A faulted channel is aborted because closing it would throw; a channel in any
                // other state is closed normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }//end Dispose
    }//end class KNmProar
}
