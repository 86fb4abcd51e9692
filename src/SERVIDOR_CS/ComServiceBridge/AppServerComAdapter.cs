/*
 * Exposes a WCF service client to COM callers: each public method turns COM-style arguments such
 * as DBNull or boxed arrays into the object[] shapes the service contract expects, forwards the
 * call through the channel held in com, and turns failures into COMException. Set_Appserver must
 * run first, because it builds the channel and remembers host and port. ProgramLogin then records
 * its input so that InicializaServer can rebuild the channel and log in again. Some methods use
 * that to retry once after a CommunicationException or TimeoutException, while others report those
 * failures at once with the fixed Message text. Dispose closes or aborts the channel.
 */
using System;

using KactusDiscovery;
using ComServiceBridge.ServiceReference;

using System.Runtime.InteropServices;
using System.ServiceModel;

namespace ComServiceBridge
{
    /// <summary>
    /// Registered for COM with a fixed class GUID and ProgId. AutoDual gives clients both
    /// early-bound and late-bound IDispatch access to every public member, so changing member order
    /// or signatures changes the COM interface seen by callers.
    /// </summary>
    [Guid("CFC9811A-5AD8-46A3-B707-34514387029F")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KBpMovfvBD.KBpMovfv")]
    public class AppServerComAdapter : IAppServerComContract, Midas.IAppServer, IDisposable
    {
        public AppServerComAdapter()
        {
        }

        /// <summary>
        /// Fixed user-facing text appended after the exception type name when a timeout or
        /// communication failure is reported without a retry.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        //WCF
        private IAppServerService com;

        /// <summary>
        /// g_data_in holds the input of the last ProgramLogin call, which InicializaServer replays.
        /// The two outputs only receive the results of that reconnect login.
        /// </summary>
        private object g_data_in, g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Remembered by Set_Appserver so InicializaServer can build a fresh channel to the same
        /// endpoint.
        /// </summary>
        private string g_host, g_port;

        /// <summary>
        /// Rebuilds the channel from the stored host and port and logs in again with the last login
        /// input, so it relies on Set_Appserver and ProgramLogin having run before.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);

            // A login result of 1 is raised as a COMException carrying the server's error text.
            // Any other result lets the caller go on to its retry, including the 0 that
            // ProgramLogin returns after its own communication failure or timeout.
            if (ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Sends a delta through the service. On a communication failure or timeout it reconnects
        /// and repeats the call once, and any exception from that repeat leaves the catch block
        /// unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value, so the COM caller receives a Null
                // variant rather than Empty.
                if (result == null) 
                    return DBNull.Value;
                else 
                    return result;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // first: a fault raised by the service is reported with its message and never
                // retried.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();

                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (result == null) 
                    return DBNull.Value;
                else 
                    return result;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();

                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (result == null)
                    return DBNull.Value;
                else 
                    return result;
            }
            catch (Exception ex)
            {
                // Any other exception becomes a COMException whose text is the exception type name
                // directly followed by its message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalises the COM arguments into the contract's shapes before the call: a null
        /// CommandText becomes an empty string, and Params always travels as an object[].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            //WCF
            if (CommandText == null)
                CommandText = "";

            // A DBNull Params becomes an empty string, which the next step wraps, so the service
            // receives {""}.
            if (Params is DBNull)
                Params = "";


            //WCF
            object[] ParamsArray;
            if (!(Params is DBNull) && Params is object[])
                ParamsArray = (object[])Params;
            else
            {
                // A scalar is wrapped in a one-element array, so Params = 5 gives {5}, while an
                // existing object[] such as {1, 2} is passed unchanged.
                ParamsArray = new object[1];
                ParamsArray[0] = Params;
            }

            try
            {
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsArray, ref OwnerData);

                // After each successful call the caller's Params is reset to an empty string.
                // Values the service writes back into ParamsArray are not copied to it.
                Params = "";

                return resultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and repeat the call once, using the arguments already normalised
                // above.
                this.InicializaServer();

                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsArray, ref OwnerData);

                Params = "";

                return resultado;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();

                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsArray, ref OwnerData);

                Params = "";

                return resultado;
            }
            catch (Exception ex)
            {   
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike AS_GetRecords, a Data value that is not DBNull is cast straight to object[]. The
        /// cast sits outside the try, so a non-array argument raises InvalidCastException to the
        /// caller unwrapped.
        /// </summary>
        public object AS_DataRequest(String ProviderName, object Data)
        {
            //WCF
            object[] DataArray;

            if (!(Data is DBNull))
                DataArray = (object[])Data;
            else
            {
                // DBNull is replaced by a one-element array holding an empty string.
                DataArray = new object[1];
                DataArray[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, DataArray);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Only communication failures are retried here; a timeout is reported at once with
                // the fixed Message text.
                this.InicializaServer();

                return com.AS_DataRequest(ProviderName, DataArray);
            }
            catch (TimeoutException timeout)
            {
                throw new COMException(timeout.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Same pattern as AS_DataRequest: one reconnect and retry on CommunicationException, and
        /// an immediate COMException on timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException timeout)
            {
                throw new COMException(timeout.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Passes OwnerData by reference, so values written by the service reach the COM caller;
        /// the retry and timeout rules match AS_GetProviderNames.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException timeout)
            {
                throw new COMException(timeout.GetType().FullName + Message);
            }
            catch (Exception ex)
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
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException timeout)
            {
                throw new COMException(timeout.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never retried: a communication failure is reported with its own message, and a timeout
        /// with the fixed Message text.
        /// </summary>
        public void AS_Execute(string ProviderName, String CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException timeout)
            {
                throw new COMException(timeout.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Logs in through the current channel. It keeps p_data_in in g_data_in before the call, so
        /// a later InicializaServer can replay the same login even if this attempt fails.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {


            //WCF
            try
            {
                this.g_data_in = p_data_in;

                // p_data_in must be an object[] or null. Any other type throws
                // InvalidCastException, which the final clause turns into a COMException.
                object[] Datain = (object[])p_data_in;

                object[] dataout;
                
                var result = com.ProgramLogin(Datain, out dataout, out p_txtError);

                p_data_out = dataout;

                return result;
            }
            catch(FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch(CommunicationException e)
            {
                // Communication failures and timeouts do not throw here. They return 0, with a
                // boxed integer 0 as output data and the exception message as the error text.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch(TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception ex)
            {   
                // Only the message is used here, without the type name.
                throw new COMException(ex.Message);                
            }   
        }

        /// <summary>
        /// Passes an object[] payload to the service's generic operation, and DBNull becomes {""}.
        /// A non-array input fails on the cast outside the try, and no failure is retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            //WCF
            object[] Datain;
            if (!(pDataIN is DBNull))
                Datain = (object[])pDataIN;
            else
            {
                Datain = new object[1];
                Datain[0] = "";
            } 


            try
            {
                object[] DataOut;

                var result = com.Generic(Datain, out DataOut);

                pDataOUT = DataOut;

                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException timeout)
            {
                throw new COMException(timeout.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time without any retry. Type name and text are separated
        /// by two spaces in every mapped error.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }            
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeout)
            {
                throw new COMException(timeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same error mapping as BuscarFechaServidor, with no return value.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }         
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeout)
            {
                throw new COMException(timeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The program array is cast inside the try, so a non-array argument surfaces as a
        /// COMException. The service's output array is handed back through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] Datain = (object[])pArrPrograma;

                object[] Dataout;

                com.BuscarPathProgramaArreglo(Datain, pStParams, pStTipUsua, pStCodUsua, out Dataout);

                pDataOUT = Dataout;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeout)
            {
                throw new COMException(timeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result, with no retry on any failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] Datain = (object[])pDataIN;

                int result = com.GenerarRMT(Datain);

                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeout)
            {
                throw new COMException(timeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same cast-inside-try and two-space error mapping as GenerarRMT, with no result.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] Datain = (object[])pDataIN;

                 com.AsignaEmpresa(Datain);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeout)
            {
                throw new COMException(timeout.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// On a communication failure or timeout this reconnects and repeats the request once. The
        /// input is cast again in each retry block because the variable from the try block is out
        /// of scope there.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] DataIn = (object[])pDataIN;

                int resultado = com.EjecutarSQL(DataIn, out object[] DataOut, out pStError);

                pDataOUT = DataOut;

                return resultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();

                object[] DataIn = (object[])pDataIN;

                int result = com.EjecutarSQL(DataIn, out object[] DataOut, out pStError);

                pDataOUT = DataOut;

                return result;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();

                object[] DataIn = (object[])pDataIN;

                int result = com.EjecutarSQL(DataIn, out object[] DataOut, out pStError);

                pDataOUT = DataOut;

                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Stores the endpoint and replaces com with a new channel from ServiceWrapper. Every call
        /// method uses com, so this must run before them.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            //WCF
            this.com = new ServiceWrapper<IAppServerService>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IDisposable Members
        /// <summary>
        /// A faulted channel is aborted because Close on a faulted WCF channel throws; otherwise it
        /// is closed normally. The casts need com to implement IClientChannel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                    ((IClientChannel)this.com).Abort();
                else
                    ((IClientChannel)this.com).Close();
            }
        }


        #endregion
    }
}
