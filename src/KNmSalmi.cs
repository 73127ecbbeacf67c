/*
 * Adapts COM callers to a session-based WCF service. Apart from Set_Appserver, the members of
 * IKNmSalmi and Midas.IAppServer forward to the ISalmiService channel held in com, converting COM
 * variants such as DBNull and single values into the object[] shapes the contract expects. Callers
 * run Set_Appserver and then ProgramLogin, and both store their inputs in fields so that
 * InicializaServer can rebuild the channel and log in again. Several methods catch a communication
 * error, and some also a timeout, then reconnect and retry the call once; the others turn the
 * failure into a COMException. WCF faults always reach the caller as a COMException carrying only
 * the fault message.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;
using KNmSalmiBD.ServiceReference;

using Midas;

namespace KNmSalmiBD
{
    /// <summary>
    /// AutoDual gives COM clients a class interface with this class's public members alongside
    /// IKNmSalmi and Midas.IAppServer, while the Guid and ProgId fix the identity under which it is
    /// registered.
    /// </summary>
    [
    ComVisible(true),
    ClassInterface(ClassInterfaceType.AutoDual),
    Guid("2DA4D783-F8BB-437D-99D5-B7AE293B4D44"),
    ProgId("KNmSalmiBD.KNmSalmi")   
    ]

    public class KNmSalmi : IKNmSalmi,Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs, so every other member needs Set_Appserver first. It
        /// is aborted and replaced by a new channel on each reconnect.
        /// </summary>
        private ISalmiService com = null;
        /// <summary>
        /// Appended after the exception type name when a timeout, or in some methods a
        /// communication error, is reported to the COM caller instead of being retried.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public object AS_ApplyUpdates(string ProviderName, object Delta, 
            int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object lresult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller receives a Null
                // variant rather than an empty one.
                if (lresult == null) return DBNull.Value;
                else return lresult;
            }
            catch (FaultException fe) { throw new COMException(fe.Message); }
            catch (CommunicationException ce)
            {
                //Reconecta el contexto -- se adiciono para solucionar problemas de bloqueo del wcf
                InicializaServer();
                // The retry runs inside the catch clause, so any exception it throws is not
                // handled by the sibling catch clauses and reaches the caller as thrown. That
                // includes the COMException from a failed re-login in InicializaServer.
                object lresult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lresult == null) return DBNull.Value;
                else return lresult;
            }
            catch (TimeoutException te)
            {
                InicializaServer();
                object lresult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lresult == null) return DBNull.Value;
                else return lresult;
            }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message);}
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
            string CommandText, ref object Params, ref object OwnerData)
        {
            // Inputs are normalized before the try, so the first attempt and any retry send the
            // same CommandText and the same lparams array.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] lparams;
            // The contract needs an object[], so a single value is wrapped. For example, Params of
            // 5 is sent as {5}, and DBNull, already replaced above, is sent as {""}.
            if (Params is object[])
                lparams = (object[])Params;
            else
            {
                lparams = new object[1];
                lparams[0] = Params;
            }
            try
            {
                object lr = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lparams, ref OwnerData);
                // Params is reset to an empty string on return, so whatever the service writes
                // back into lparams is never passed to the COM caller.
                Params = "";
                return lr;
            }
            catch (FaultException fe) { throw new COMException(fe.Message); }
            catch (CommunicationException ce) 
            {
                //Reconecta el contexto -- se adiciono para solucionar problemas de bloqueo del wcf
                InicializaServer();
                object lr = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lparams, ref OwnerData);
                Params = "";
                return lr; 
            }
            catch (TimeoutException te) 
            {
                InicializaServer();
                object lr = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lparams, ref OwnerData);
                Params = "";
                return lr; 
            }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
       

        }
        public object  AS_DataRequest(string ProviderName, object Data)
        {
            object[] ldata;
            // Any non-DBNull Data must already be an object[]. The cast sits outside the try, so
            // another type raises InvalidCastException without being wrapped. DBNull becomes a
            // one-element array holding an empty string.
            if (!(Data is DBNull))
                ldata = (object[])Data;
            else
            {
                ldata = new object[1];
                ldata[0] = "";
            }

            // Only a communication error is retried here. A timeout is reported with the
            // inactivity text, and the three methods after this one follow the same pattern.
            try { return com.AS_DataRequest(ProviderName, ldata); }
            catch (FaultException fe) { throw new COMException(fe.Message); }
            catch (CommunicationException ce)
            {
                //Reconecta el contexto -- se adiciono para solucionar problemas de bloqueo del wcf
                InicializaServer();
                return com.AS_DataRequest(ProviderName, ldata); 
            }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }
        public object AS_GetProviderNames()
        {
            try { return com.AS_GetProviderNames(); }
            catch (FaultException fe) { throw new COMException(fe.Message); }
            catch (CommunicationException ce)
            {
                //Reconecta el contexto -- se adiciono para solucionar problemas de bloqueo del wcf
                InicializaServer();
                return com.AS_GetProviderNames(); 
            }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try { return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (FaultException fe) { throw new COMException(fe.Message); }
            catch (CommunicationException ce) 
            {
                //Reconecta el contexto -- se adiciono para solucionar problemas de bloqueo del wcf
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData); 
            }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
            
        }
        public object AS_RowRequest( string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try { return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (FaultException fe) { throw new COMException(fe.Message); }
            catch (CommunicationException ce)
            {
                //Reconecta el contexto -- se adiciono para solucionar problemas de bloqueo del wcf
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); 
            }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
            
        }

        /// <summary>
        /// This method never reconnects: communication errors and timeouts both become
        /// COMException. Params and OwnerData are passed straight through, so they carry back
        /// whatever the service returns.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try { com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData); }
            catch (FaultException fe) { throw new COMException(fe.Message); }
            catch (CommunicationException ce) { throw new COMException(ce.Message); }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
            
        }

        /// <summary>
        /// Login input, plus the output and error text of the latest re-login. They are kept so
        /// that InicializaServer can replay ProgramLogin after a reconnect.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values from the latest Set_Appserver call, reused when InicializaServer
        /// rebuilds the channel.
        /// </summary>
        private string g_address;
        private string g_service;
        /// <summary>
        /// Order matters: the channel must be rebuilt before the login is replayed on it. A login
        /// result of 1 is treated as failure and raised with the service's error text, and so is the
        /// 0 that ProgramLogin returns with p_data_out set to 0 on communication or timeout errors.
        /// </summary>
        private void InicializaServer()

        {
            this.Set_Appserver(this.g_address, this.g_service);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror)==1 || g_data_out is int)
                throw new COMException(g_Txterror);
        }
        public void Set_Appserver(string address, string service)
        {

            // Stored before the channel is built, so a later reconnect targets the same endpoint
            // even if building the channel fails.
            g_address=address;
            g_service=service;
            // The channel being replaced is aborted, as it may be faulted, so its connection is released.
            if (com != null) ((System.ServiceModel.IClientChannel)this.com).Abort();
            com = new ServiceWrapper<ISalmiService>(address, service).Channel;
        }
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the service call, even when that login then fails, so that a
                // reconnect replays this same input.
                g_data_in = p_data_in;
                
                object[] lData;
                // A p_data_in that is not an object[] fails this cast and reaches the caller as a
                // COMException through the general catch.
                int rr = com.ProgramLogin((object[])p_data_in, out lData, out p_txtError);
                p_data_out = lData;
                return rr;
            }
            catch (FaultException fe) { throw new COMException(fe.Message); }
            catch (CommunicationException ce) { p_data_out = 0; p_txtError = ce.Message; return 0; }
            catch (TimeoutException te) { p_data_out = 0; p_txtError = te.Message; return 0; }
            catch (Exception e) { throw new COMException(e.Message); }
        }
        public int Generic(object pDataIN, out  object pDataOUT)
        {
            object[] lDatain;

            // DBNull becomes a one-element array holding an empty string. Any other value must be
            // an object[], and that cast is outside the try, so a mismatch raises
            // InvalidCastException without being wrapped.
            if (pDataIN is DBNull)
            {
                lDatain = new object[1];
                lDatain[0] = "";
            }
            else
                lDatain = (object[])pDataIN;

            // This method does not reconnect. A communication error is reported with the same
            // inactivity text as a timeout, after the exception type name.
            try
            {
                object[] pDataOUT1;
                int ret= com.Generic(lDatain, out pDataOUT1);
                pDataOUT = pDataOUT1;
                return ret;
            }
            catch (FaultException fe) { throw new COMException(fe.Message); }
            catch (CommunicationException ce) { throw new COMException(ce.GetType().FullName + this.Message); }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + this.Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + e.Message); }
        }
        
        /// <summary>
        /// Like the four methods after it, this makes a single attempt. It reports communication
        /// errors and timeouts as the exception type name, two spaces and the inactivity text, and
        /// other errors with their own message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fe) { throw new COMException(fe.Message); }
            catch (CommunicationException ce) { throw new COMException(ce.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + "  " + this.Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fe) { throw new COMException(fe.Message); }
            catch (CommunicationException ce) { throw new COMException(ce.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + "  " + this.Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUT1;
                // The cast sits inside the try, so a pArrPrograma that is not an object[] is
                // reported as a COMException naming InvalidCastException. The same holds for
                // pDataIN in GenerarRMT, AsignaEmpresa and EjecutarSQL.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT1);
                pDataOUT = pDataOUT1;
            }
            catch (FaultException fe) { throw new COMException(fe.Message); }
            catch (CommunicationException ce) { throw new COMException(ce.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + "  " + this.Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }

        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException fe) { throw new COMException(fe.Message); }
            catch (CommunicationException ce) { throw new COMException(ce.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + "  " + this.Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException fe) { throw new COMException(fe.Message); }
            catch (CommunicationException ce) { throw new COMException(ce.GetType().FullName + "  " + this.Message); }
            catch (TimeoutException te) { throw new COMException(te.GetType().FullName + "  " + this.Message); }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }
        /// <summary>
        /// Like AS_ApplyUpdates, this retries once after a reconnect, for both communication errors
        /// and timeouts.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOUT1;
                // A failure of the cast or of the service call lands in the catch clauses below.
                // Only a communication error or a timeout leads to the reconnect and retry.
                int ret = com.EjecutarSQL((object[])pDataIN, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return ret;
            }
            catch (FaultException fe) { throw new COMException(fe.Message); }
            catch (CommunicationException ce)
            {
                //Reconecta el contexto -- se adiciono para solucionar problemas de bloqueo del wcf
                InicializaServer();
                object[] pDataOUT1;
                // This point is reached only after the first cast succeeded, so the same pDataIN
                // casts again without error. The retried call's own exceptions escape unwrapped,
                // as in AS_ApplyUpdates.
                int ret = com.EjecutarSQL((object[])pDataIN, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return ret;
            }
            catch (TimeoutException te) 
            {
                InicializaServer();
                object[] pDataOUT1;
                int ret = com.EjecutarSQL((object[])pDataIN, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return ret;
            }
            catch (Exception e) { throw new COMException(e.GetType().FullName + "  " + e.Message); }
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
 
        }


        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted instead of closed, because closing a faulted WCF
                // channel throws. A channel in any other state is closed.
                if (((System.ServiceModel.IClientChannel)this.com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)this.com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)this.com).Close();
                }
            }
        }
    }

}
