/*
 * Exposes a COM-creatable object that forwards gateway and provider calls to a WCF channel held in
 * com, and turns WCF errors into COMException for COM callers. Set_Appserver has to run first,
 * because it creates the channel and records the address and service name; ProgramLogin then
 * records its input. These stored values let InicializaServer rebuild the channel and replay the
 * login after a CommunicationException, after which several methods retry their call once. A
 * failure during such a retry is not caught by the sibling handlers and leaves as the raw
 * exception. Dispose closes or aborts the current channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KNmWelvavoBD.ServiceReference;

namespace KNmWelvavoBD
{
    /// <summary>
    /// AutoDual exposes a dual class interface to both late-bound and vtable-bound COM clients, so
    /// the order and signatures of the public members form part of its COM layout.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("3B18C900-DE2F-4585-B5D5-2AF29BF54061")]
    [ComVisible(true)]
    [ProgId("KNmWelvavoBD.KNmWelvavo")]
    public class KNmWelvavo : IAppServerGateway, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs. Any call made before then throws a NullReferenceException
        /// inside its try block, which the general handler reports as a COMException.
        /// </summary>
        IKNmWelvavoWCF com;
        /// <summary>
        /// Last login input, kept so InicializaServer can replay the same login on a new channel;
        /// g_data_out and g_Txterror receive the replay's results.
        /// </summary>
        private Object g_data_in;
        private Object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values from the last Set_Appserver call, reused whenever InicializaServer
        /// rebuilds the channel.
        /// </summary>
        private string g_address;
        private string g_serviceName;

        /// <summary>
        /// Appended to the exception type name when a call times out and, in several methods, when
        /// communication fails. For example, a timeout in AS_ApplyUpdates yields
        /// "System.TimeoutException" followed directly by this text, with no separator.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// A null result becomes DBNull.Value, so the COM caller receives a database null instead
        /// of a null reference.
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData)
        {
            Object Result;

            // Handler order matters here and in every method below: FaultException derives from
            // CommunicationException, so it is caught first, and a service fault never triggers a
            // reconnect.
            try
            {
                Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Result == null)
                    return DBNull.Value;
                return Result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The channel is rebuilt and the login replayed, then the update is sent once
                // more. If this retry fails, its exception escapes unchanged, because the handlers
                // below do not cover exceptions raised inside this catch block.
                InicializaServer();
                Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Result == null)
                    return DBNull.Value;
                return Result;
            }
            catch (TimeoutException ex)
            {
                // A timeout also rebuilds the channel, but instead of retrying it reports the
                // inactivity message.
                InicializaServer();
                throw new COMException(ex.GetType().FullName+(Message));
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName+(ex.Message));
            }
        }

        /// <summary>
        /// Normalizes COM arguments before the call. A null CommandText becomes "", DBNull Params
        /// becomes "", and any value that is not an array is wrapped: Params = 5 is sent as {5},
        /// DBNull as {""}, while an object array passes through unchanged.
        /// </summary>
        public Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object Params, ref Object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] p;
            if (Params is object[])
            {
                p = (object[])Params;
            }
            else
            {
                p = new object[1] { Params };
            }
            Object Result;
            try
            {
                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                // Params is reset to "" after every call, so any values the service writes back
                // into p never reach the caller.
                Params = "";
                return Result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (TimeoutException)
            {
                // Unlike the other provider calls, a timeout here rebuilds the channel and retries
                // the read.
                InicializaServer();
                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName+(ex.Message));
            }
        }

        public Object AS_DataRequest(string ProviderName, Object Data)
        {
            // p is declared outside the try, so the reconnect handler can resend the same array.
            object[] p = null;
            try
            {
            // Non-DBNull Data has to be an object array. Another type fails the cast, and the
            // general handler reports that InvalidCastException as a COMException.
            if (!(Data is DBNull))
            {
                p = (object[])Data;
            }
            else
            {
                p = new object[1] { "" };
            }
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (TimeoutException ex)
            {
                // No reconnect on timeout here, unlike on a communication failure.
                throw new COMException(ex.GetType().FullName+(Message));
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName+(ex.Message));
            }
        }

        /// <summary>
        /// AS_GetParams and AS_RowRequest below follow the same pattern: a communication failure
        /// causes one reconnect and retry, while a timeout only reports the inactivity message.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName+(Message));
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName+(ex.Message));
            }
        }

        public Object AS_GetParams(string ProviderName, ref Object OwnerData)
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
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName+(Message));
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName+(ex.Message));
            }
        }

        public Object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref Object OwnerData)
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
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName+(Message));
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName+(ex.Message));
            }
        }

        /// <summary>
        /// AS_Execute never reconnects; a communication failure is reported with its own message
        /// only.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName+(Message));
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName+(ex.Message));
            }
        }

        /// <summary>
        /// Rebuilds the channel from the stored endpoint and replays the stored login. A login
        /// result of 1 counts as failure, and its error text becomes the COMException message; any
        /// other result returns control so the caller can retry on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_address, g_serviceName);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string address, string serviceName)
        {
            g_address = address;
            g_serviceName = serviceName;
            // The channel being replaced is aborted, so its connection is not left open.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The IClientChannel casts in this class depend on the channel created here also
            // implementing that interface.
            com = new KactusDiscovery.ServiceWrapper<IKNmWelvavoWCF>(address, serviceName).Channel;
        }

        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so even a login that fails can later be replayed by
                // InicializaServer. Input that is not an object array fails the cast and surfaces
                // as a COMException.
                g_data_in = p_data_in;
                object[] pDataIn = (object[])p_data_in;
                object[] pDataOut;
                int res = com.ProgramLogin(pDataIn, out pDataOut, out p_txtError);
                p_data_out = pDataOut;
                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication failures and timeouts do not throw here: they return 0 with the
                // exception message as error text and a boxed 0 as output.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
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

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] p;
            // DBNull input is sent as {""}. Any other input has to be an object array already, and
            // because this cast sits outside the try, a wrong type escapes as a raw
            // InvalidCastException.
            if (pDataIN is System.DBNull)
            {
                p = new object[1] { "" };
            }
            else
            {
                p = (object[])pDataIN;
            }
            try
            {
                object[] pData;
                int res = com.Generic(p, out pData);
                pDataOUT = pData;
                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic never reconnects; both communication failures and timeouts report the
                // inactivity message.
                throw new COMException(ex.GetType().FullName+(Message));
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName+(Message));
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName+(ex.Message));
            }
        }

        /// <summary>
        /// This method and the ones after it, through AsignaEmpresa, never reconnect, and their
        /// messages put two spaces between the exception type name and the text.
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
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName+"  "+(Message));
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName+"  "+(Message));
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName+"  "+(ex.Message));
            }
        }

        public void ActualizarSalidas(string  pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName+"  "+(Message));
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName+"  "+ (Message));
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (ex.Message));
            }
        }

        public void BuscarPathProgramaArreglo( object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, as it does in GenerarRMT and AsignaEmpresa, so an
                // argument that is not an array is reported as a COMException naming
                // InvalidCastException.
                object[] p = (object[])pArrPrograma;
                object[] pData;
                com.BuscarPathProgramaArreglo(p, pStParams,pStTipUsua,pStCodUsua ,out pData);
                pDataOUT = pData;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (ex.Message));
            }
        }
        
        public int GenerarRMT(object  pDataIN)
        {
            try
            {
                object[] p = (object[])pDataIN;
                return com.GenerarRMT(p);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (ex.Message));
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] p = (object[])pDataIN;
                com.AsignaEmpresa(p);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + (ex.Message));
            }
        }

        public int EjecutarSQL(object  pDataIN,out object pDataOUT, out string pStError)
        {
            try
            {
                object[] p = (object[])pDataIN;
                object[] pData;
                int res = com.EjecutarSQL(p,out pData, out pStError);
                pDataOUT = pData;
                return res;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The channel is rebuilt, the login replayed and the statement run once more; if
                // this retry fails, its exception escapes unchanged. The timeout handler below
                // also rebuilds the channel, but reports the inactivity message instead of
                // retrying.
                InicializaServer();

                object[] p = (object[])pDataIN;
                object[] pData;
                int res = com.EjecutarSQL(p, out pData, out pStError);
                pDataOUT = pData;
                return res;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + (Message));
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void Dispose()
        {
            if (null != this.com)
            {
                // A faulted channel is aborted, because Close on a faulted WCF channel throws; any
                // other state is closed normally. com keeps its reference afterwards.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

    }
}
