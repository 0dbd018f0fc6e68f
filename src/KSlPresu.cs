/*
 * Exposes a COM object that forwards calls from COM clients to a sessionful WCF service contract,
 * IKSlPresuWCF, over the channel held in the field com. Set_Appserver creates that channel and
 * records the host and port. ProgramLogin then sends the login data and keeps it in g_data_in.
 * Methods reshape variant arguments into the object[] forms the contract expects and turn WCF
 * exceptions into COMException. Several methods handle a CommunicationException by calling
 * InicializaServer, which builds a fresh channel from the stored host and port, replays the stored
 * login, and then sends the failed call once more.
 */
using System;
using System.Runtime.InteropServices;
using KSlPresuBD.ServiceReference;
using KactusDiscovery;

namespace KSlPresuBD
{
    /// <summary>
    /// Interface exported to COM under a fixed GUID. Its Object parameters carry variants, and the
    /// methods that forward them cast them to object[], so callers must pass variant arrays
    /// wherever the contract takes arrays.
    /// </summary>
    [ComVisible(true)]
    [Guid("386272FF-669F-477C-8554-33CA4718FF80")]
    public interface IKSlPresu
    {
        /// <summary>
        /// Has to be called before any other member, because it creates the channel every other
        /// call uses. Until then com is null, and calls fail with a COMException built from a
        /// NullReferenceException.
        /// </summary>
        void Set_Appserver(string host, string port);
        Int32 ProgramLogin(Object p_data_in, out object p_data_out, out string p_txtError);
        Int32 Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor(); 
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        Int32 GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }
    
    /// <summary>
    /// AutoDual exposes the class's own public members, including the Midas.IAppServer ones, as a
    /// dual interface to early- and late-bound COM clients, registered under the ProgId
    /// KSlPresuBD.KSlPresu.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("B01E5FBC-F641-433F-9DA7-368890BC970A")]
    [ProgId("KSlPresuBD.KSlPresu")]
    [ComVisible(true)]
    public class KSlPresu : IKSlPresu, Midas.IAppServer,IDisposable
    {
        #region "COM"
        /// <summary>
        /// Current channel to the service. Every forwarding method reads it at call time, so after
        /// InicializaServer replaces it, the retry goes over the new channel.
        /// </summary>
        ServiceReference.IKSlPresuWCF com;
        /// <summary>
        /// g_data_in holds the last input given to ProgramLogin so that InicializaServer can log in
        /// again with it; g_data_out only receives the output of that replayed login.
        /// </summary>
        Object g_data_in, g_data_out;
        /// <summary>
        /// Error text from the replayed login; it becomes the COMException message when that login
        /// returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused on every reconnect.
        /// </summary>
        string g_host, g_port;
        /// <summary>
        /// Appended to the exception type name for timeouts and for some communication failures.
        /// For example, a timeout in AS_GetParams gives "System.TimeoutException" followed directly
        /// by this text.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #region "Appserver vía WCF"
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            System.Object retVal;
            try
            {
                retVal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value, which COM interop marshals as a null
                // variant rather than an empty one. The other AS_ methods return null unchanged.
                if (retVal == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return retVal;
                }

            }
            catch (System.ServiceModel.FaultException exfault)
            {
                // FaultException derives from CommunicationException, so this catch has to come
                // first. A fault raised by the service is reported as is, instead of triggering a
                // reconnect and a second send of the Delta.
                throw new COMException(exfault.Message);

            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Reconnects, logs in again and retries once. If the retry throws, that exception
                // leaves this catch as its own type, not wrapped in a COMException.
                InicializaServer();
                retVal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retVal == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return retVal;
                }
            }
            catch (System.TimeoutException ex)
            {
                // A timeout is not retried: the server may have applied the Delta before the reply
                // was lost, and sending it again would apply it twice.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                // Other exceptions keep their type name in the message. An InvalidCastException,
                // for example, becomes "System.InvalidCastException" followed by its message, with
                // no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Normalises the arguments before the call: a null CommandText is sent as "", and Params
        /// is always sent as an object[].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull becomes "", so it is sent below as the one-element array {""}.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] p;
            // An existing array is sent as is, and any other value is wrapped. For example, Params
            // = 7 gives p = {7}.
            if ((Params is object[]) && (!(Params is DBNull)))
            {
                p = (object[])Params;
            }
            else
            {
                p = new object[1];
                p[0] = Params;
            }

            System.Object retVal;
            try
            {
                retVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                // Params is set to "" after a successful call, so the caller gets back an empty
                // string, not the array the service returned through ref p.
                Params = "";
                return retVal;
            }
            catch (System.ServiceModel.FaultException exfault)
            {
                throw new COMException(exfault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                retVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return retVal;
            }
            catch (System.TimeoutException ex)
            {
                // Unlike AS_ApplyUpdates and the other AS_ methods, a timeout here also reconnects
                // and requests the records once more.
                InicializaServer();
                retVal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return retVal;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Data must be DBNull or an object[]. The cast runs before the try, so any other value
        /// reaches the caller as an InvalidCastException instead of a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] p;
            if (!(Data is DBNull))
            {
                p = (object[])Data;
            }
            else
            {
                // DBNull is sent as {""}, as in AS_GetRecords.
                p = new object[1];
                p[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (System.ServiceModel.FaultException exfault)
            {
                throw new COMException(exfault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Forwards without changing the arguments. A communication failure gets one reconnect and
        /// retry, while a timeout only produces a COMException. AS_GetParams and AS_RowRequest
        /// below follow the same pattern.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException exfault)
            {
                throw new COMException(exfault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exfault)
            {
                throw new COMException(exfault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exfault)
            {
                throw new COMException(exfault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// The only AS_ method that never reconnects: a communication failure becomes a
        /// COMException carrying just its message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exfault)
            {
                throw new COMException(exfault.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion
        #region "Métodos Appserver directos"
        public Int32 ProgramLogin(Object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so later reconnects replay this input whatever the
                // outcome of this login.
                g_data_in = p_data_in;
                object[] pInData = (object[])p_data_in;
                object[] pOuData;
                // The contract uses typed arrays, so the output goes through the local pOuData and
                // is then boxed into the Object out parameter for COM.
                Int32 returnValue = com.ProgramLogin(pInData, out pOuData, out p_txtError);

                p_data_out = pOuData;
                return returnValue;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Connection failures and timeouts are not thrown. The method returns 0, sets
                // p_data_out to a boxed 0, and passes the exception message back in p_txtError.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }
        public Int32 Generic(Object pDataIN, out Object pDataOUT)
        {
            object[] p;
            // DBNull is sent as {""}. Any other non-array value fails the cast before the try and
            // reaches the caller as an InvalidCastException.
            if (pDataIN is DBNull)
            {
                p = new object[1];
                p[0] = "";
            }
            else
            {
                p = (object[])pDataIN;
            }
            try
            {
                object[] pOuData;
                Int32 returnValue = com.Generic(p, out pOuData);
                pDataOUT = pOuData;
                return returnValue;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // No reconnect here: communication failures and timeouts both become a
                // COMException with the type name followed by Message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // From here on, the direct methods join the type name and the text with two
                // spaces, unlike the AS_ methods and Generic.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object[]; a failed cast is caught below and reported
                // with its type name. The service's output array is handed back boxed in pDataOUT.
                object[] pInData = (object[])pArrPrograma;
                object[] pOuData;
                com.BuscarPathProgramaArreglo(pInData, pStParams, pStTipUsua, pStCodUsua, out pOuData);
                pDataOUT = pOuData;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public Int32 GenerarRMT(Object pDataIN)
        {
            try
            {
                // The input must be an object[]. The service's integer result is returned
                // unchanged, and communication failures are not retried.
                object[] pInData = (object[])pDataIN;
                return com.GenerarRMT(pInData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                // Same shape as GenerarRMT, but with no result. A broken connection or timeout is
                // reported with Message instead of being retried.
                object[] pInData = (object[])pDataIN;
                com.AsignaEmpresa(pInData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            try
            {
                object[] pInData = (object[])pDataIN;
                object[] pOuData;
                Int32 returnValue = com.EjecutarSQL(pInData, out pOuData, out pStError);
                pDataOUT = pOuData;
                return returnValue;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The only method in this region that reconnects and resends after a communication
                // failure. The input is cast again because the try block's locals are out of scope
                // in this catch.
                InicializaServer();
                object[] pInData = (object[])pDataIN;
                object[] pOuData;
                Int32 returnValue = com.EjecutarSQL(pInData, out pOuData, out pStError);
                pDataOUT = pOuData;
                return returnValue;
            }
            catch (System.TimeoutException ex)
            {
                // As in AS_ApplyUpdates, a statement that timed out may already have run, so it is
                // not sent again.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion
        private void InicializaServer()
        {
            // Set_Appserver must run before the login so the new login goes over the new channel.
            // It also stores the host and port again, so later reconnects use the same pair.
            Set_Appserver(g_host, g_port); 
            // Replays the login stored in g_data_in. A result of 1 throws a COMException carrying
            // the returned error text, which ends the caller's catch before its retry.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
            
        }
        /// <summary>
        /// This creates a new channel for every call. The previous channel is aborted first, so
        /// a reconnect does not leave it open; Dispose closes the latest one.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // On the first call com is null, so there is no previous channel to abort.
            if (com != null)
            {
                ((System.ServiceModel.ICommunicationObject)com).Abort();
            }
            // The new channel is built from the given host and port; every forwarding method picks
            // it up through com on its next call.
            com = new ServiceWrapper<IKSlPresuWCF>(host, port).Channel;
        }
        #region "Estado del canal WCF"
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted because Close on a faulted WCF channel throws; any
                // other state is closed normally. The field is not cleared, so the same channel
                // object stays in com afterwards.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    ((System.ServiceModel.ICommunicationObject)com).Close();
                }
            }
        }
        #endregion
        #endregion
    }
}
