/*
 * Exposes a session-based WCF service to COM clients. Set_Appserver builds the channel, and every
 * other member forwards its call over that channel, turning COM variants into object arrays and
 * turning errors into COMException. Set_Appserver must run before any other call, because com
 * stays null until then. When a call breaks its connection or times out, several methods call
 * InicializaServer, which rebuilds the channel from the saved server and port and replays the last
 * login with its saved input. Those methods then repeat the call once. The remaining methods
 * instead raise the inactivity message.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmAsfheBD
{
    /// <summary>
    /// The fixed Guid and ProgId are what COM clients register and create this class by, so
    /// changing either breaks existing registrations.
    /// </summary>
    [Guid("48AFF827-3DDC-4C04-BDEA-029FAC657025")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KNmAsfheBD.KNmAsfhe")]
    public class KNmAsfhe : IKNmAsfhe, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy for the current session. Set_Appserver replaces it on every call, and it
        /// is null before the first one.
        /// </summary>
        private ServiceReference.IKNmAsfheWCF com;
        /// <summary>
        /// Owns com. The previous instance is aborted before it is replaced, so the old channel is
        /// not left open.
        /// </summary>
        private ServiceWrapper<ServiceReference.IKNmAsfheWCF> factory;
        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer when it reconnects.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        /// <summary>
        /// Error text from the replayed login. InicializaServer uses it as the COMException message
        /// when that login fails.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Kept so InicializaServer can rebuild the channel to the same address and port.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Reported after the exception type name when a method that does not reconnect hits a
        /// timeout or a broken connection. The text asks the user to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KNmAsfhe() { }

        /// <summary>
        /// The order matters: the channel is rebuilt first so that the login runs over the new
        /// session. ProgramLogin returns 1 both for a refused login and for a connection failure,
        /// so either case ends here as a COMException. Otherwise the caller repeats its own call on
        /// the fresh channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);//si no pudo hacer login correctamente entonces tira una exepcion
        }

        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            //lee la ip y el puerto del servidor y lo asigna igual a comodin
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            if (factory != null)
                factory.Abort();//libera el canal anterior y su fabrica antes de reconectar
            factory = new ServiceWrapper<ServiceReference.IKNmAsfheWCF>(pStServidor, pStPuerto);
            // Every forwarding method reads com, so from here on all calls go to the new server,
            // and the old session and its login are gone.
            com = factory.Channel;

        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException must stay ahead of CommunicationException, which it derives from.
            // Server-side faults are reported to the caller and never retried.
            try
            {
                Object tmp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop marshals as a Null
                // variant rather than an empty one.
                if (tmp == null)
                    return DBNull.Value;
                return tmp;
            }
            catch (FaultException ee)
            {
                throw new COMException(ee.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs inside the catch block, so a second failure escapes as its
                // original exception, not as a COMException. ErrorCount and OwnerData come from
                // the retried call.
                InicializaServer();
                Object tmp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (tmp == null)
                    return DBNull.Value;
                return tmp;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Object tmp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (tmp == null)
                    return DBNull.Value;
                return tmp;
            }
            catch (Exception e)
            {
                // The type name and the message are joined with no separator, so the text reads
                // like "System.InvalidCastException" followed directly by the message.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // A DBNull Params becomes an empty string and then falls into the single-element wrap
            // below. DBNull gives {""}, a scalar 5 gives {5}, and an object[] is sent unchanged.
            if (Params is DBNull)
                Params = "";

            Object[] objParams;
            if (Params is object[] && !(Params is DBNull))
            {
                objParams = (Object[])Params;
            }
            else
            {
                objParams = new Object[1];
                objParams[0] = Params;
            }

            try
            {
                Object tmp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                // Once a call returns, the caller's Params is always reset to an empty string.
                // Whatever the service hands back in objParams is not passed on.
                Params = "";
                return tmp;
            }
            catch (FaultException ee)
            {
                throw new COMException(ee.Message);
            }
            catch (CommunicationException)
            {
                // The reconnect and single retry are the same as in AS_ApplyUpdates, including the
                // unwrapped second failure.
                InicializaServer();
                Object tmp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return tmp;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Object tmp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return tmp;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objData;

            // Any Data that is not DBNull must be an object array. The cast is outside the try, so
            // another type raises InvalidCastException directly rather than a COMException. DBNull
            // is sent as {""}.
            if (!(Data is DBNull))
            {
                objData = (Object[])Data;
            }
            else
            {
                objData = new Object[1];
                objData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (FaultException ee)
            {
                throw new COMException(ee.Message);
            }
            catch (CommunicationException)
            {
                // Only a broken connection is retried here. A timeout raises the inactivity
                // message instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ee)
            {
                throw new COMException(ee.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once. This has no arguments to rebuild, so the retry only
                // needs the fresh channel.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ee)
            {
                throw new COMException(ee.Message);
            }
            catch (CommunicationException)
            {
                // OwnerData takes whatever the retried call returns, replacing the value from the
                // failed attempt.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ee)
            {
                throw new COMException(ee.Message);
            }
            catch (CommunicationException)
            {
                // The same retry-once pattern. A timeout in this method is not retried.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ee)
            {
                throw new COMException(ee.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        public int ProgramLogin(object p_data_in,out object p_data_out,out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;//guarda los datos de ingreso en caso de que se deba reconectar
                // g_data_in is saved before this cast, so a bad input is still stored. The cast
                // sits inside the try, so a non-array input comes back through the last catch as a
                // COMException.
                object[] DataIN = (object[])p_data_in;
                object [] DataOUT;
                int rc = com.ProgramLogin(DataIN, out DataOUT, out p_txtError);
                p_data_out = DataOUT;
                // rc is passed through unchanged, and InicializaServer treats 1 as a failed login.
                return rc;
            }
		  	catch (FaultException ee)
		   	{
                throw new COMException(ee.Message);
            }
            catch (CommunicationException e)
            {
                // Connection problems during login are not raised. The method returns 1, as a refused
                // login does, and passes the error text through the out parameter instead.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                // A timeout is handled like a broken connection: the method returns 1 and
                // p_data_out is a boxed 0.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] DataIN;
            // DBNull is sent as {""}, as in AS_DataRequest. The cast for any other input runs
            // before the try, so it is not wrapped.
            if (pDataIN is DBNull)
            {
                DataIN = new Object[1];
                DataIN[0] = "";
            }
            else
            {
                DataIN = (object[])pDataIN;
            }

            try
            {
                Object[] DataOUT;
                int tmp = com.Generic(DataIN, out DataOUT);
                pDataOUT = DataOUT;
                return tmp;
            }
            catch (FaultException ee)
            {
                throw new COMException(ee.Message);
            }
            catch (CommunicationException e)
            {
                // Generic never reconnects. Connection errors and timeouts both raise the
                // inactivity message after the type name.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ee)
            {
                throw new COMException(ee.Message);
            }
            catch (CommunicationException e)
            {
                // From this method on, error texts join the type name and the message with two
                // spaces.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ee)
            {
                throw new COMException(ee.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // In this method and the ones below, the cast to object[] sits inside the try. A
                // wrong input type therefore comes back as a COMException naming
                // InvalidCastException.
                Object[] ArrPrograma = (Object[])pArrPrograma;
                Object[] tmp;
                com.BuscarPathProgramaArreglo(ArrPrograma, pStParams, pStTipUsua, pStCodUsua, out tmp);
                pDataOUT = tmp;
            }
            catch (FaultException ee)
            {
                throw new COMException(ee.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                Object[] DataIN = (Object[])pDataIN;
                // The int code from the service is returned unchanged.
                return com.GenerarRMT(DataIN);
            }
            catch (FaultException ee)
            {
                throw new COMException(ee.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                Object[] DataIN = (Object[])pDataIN;
                // A void call, so success is signalled only by the absence of an exception.
                com.AsignaEmpresa(DataIN);
            }
            catch (FaultException ee)
            {
                throw new COMException(ee.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] DataIN = (Object[])pDataIN;
                Object[] DataOUT;
                int tmp = com.EjecutarSQL(DataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return tmp;
            }
            catch (FaultException ee)
            {
                throw new COMException(ee.Message);
            }
            catch (CommunicationException)
            {
                // EjecutarSQL reconnects on both a broken connection and a timeout. It then casts
                // pDataIN again and repeats the call once, and errors from that retry are not
                // wrapped.
                InicializaServer();
                Object[] DataIN = (Object[])pDataIN;
                Object[] DataOUT;
                int tmp = com.EjecutarSQL(DataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return tmp;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Object[] DataIN = (Object[])pDataIN;
                Object[] DataOUT;
                int tmp = com.EjecutarSQL(DataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return tmp;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IDisposable Members

        /// <summary>
        /// A faulted channel can only be aborted, since Close on it throws; a channel in any other
        /// state is closed normally, and aborted when the server is already gone.
        /// </summary>
        public void Dispose()
        {
            // com is null when Set_Appserver was never called, in which case nothing is closed.
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((System.ServiceModel.IClientChannel)com).Abort();
                else
                {
                    try
                    {
                        ((System.ServiceModel.IClientChannel)com).Close();
                    }
                    catch (CommunicationException)
                    {
                        ((System.ServiceModel.IClientChannel)com).Abort();
                    }
                }
            }
        }

        #endregion
    }
}
