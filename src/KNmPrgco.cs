/*
 * Exposes a WCF client to COM callers. Each member unpacks COM variants into object arrays, sends
 * the call over the single session channel held in com, and turns WCF failures into COMException.
 * Set_Appserver must run first to build the channel, then ProgramLogin. Both store their arguments
 * in fields that InicializaServer replays to reconnect and sign in again. After a link failure
 * some members repeat the call once, some only reconnect and the rest just report it. Dispose
 * closes the channel, or aborts it if it is faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using KactusDiscovery;
using Microsoft.Win32;
using KNmPrgcoBD.ServiceReference;

namespace KNmPrgcoBD
{
    /// <summary>
    /// AutoDual publishes a class interface with this class's members for both early and late
    /// binding, and the ProgId lets COM clients create the object by name.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("A7DB9882-485D-4395-9E94-E4FE785DF79E")]
    [ProgId("KNmPrgcoBD.KNmPrgco")]
    public class KNmPrgco : IKNmPrgco, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, so a member called before that fails with a
        /// NullReferenceException, which its catch-all clause turns into a COMException.
        /// </summary>
        private IProgramService com;
        /// <summary>
        /// Saved by ProgramLogin and replayed by InicializaServer. g_data_out and g_Txterror
        /// receive that replayed login's results, and g_Txterror becomes the COMException text when
        /// it returns 1.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Appended after the exception type name when some link failures are reported. In
        /// AS_DataRequest, for example, a timeout gives "System.TimeoutException" directly followed
        /// by this text, while the members from BuscarFechaServidor on put two spaces between them.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Last address passed to Set_Appserver, kept so InicializaServer can rebuild the same
        /// channel.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// COM activation through the ProgId needs a public parameterless constructor; no channel
        /// exists until Set_Appserver runs.
        /// </summary>
        public KNmPrgco()
        {
        }

        #region IAppServer Members

        /// <summary>
        /// Converts server results and failures for the COM caller. A dropped link or timeout
        /// triggers one reconnect and sign-in. After a dropped link the call is repeated once; after
        /// a timeout it is not, since the server may already have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object obj = null;

            try
            {
                obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value, so the COM caller receives a Null variant
                // rather than an Empty one.
                if (obj == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return obj;
                }
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause must come
                // before that one. It passes on the server's own error text, while the next clause
                // would treat the fault as a dropped link and resend the delta.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                // The repeated call runs inside a catch clause, so if it fails as well, its
                // exception leaves the method as thrown rather than as a COMException.
                obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (obj == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return obj;
                }
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Any other failure, including a NullReferenceException before Set_Appserver has
                // run, is reported with its type name in front of its message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A null CommandText is sent as an empty string and Params is always sent as an array.
        /// Unlike AS_ApplyUpdates, both a dropped link and a timeout reconnect, sign in again and
        /// repeat the read once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull becomes an empty string first, which the next step wraps, so DBNull is sent
            // as the one-element array { "" }.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] lParametros;

            // An incoming object array is sent as it is; any other value, such as 5, is wrapped as
            // { 5 }.
            if (Params is object[] && !(Params is DBNull))
            {
                lParametros = (object[])Params;
            }
            else
            {
                lParametros = new object[1];
                lParametros[0] = Params;
            }

            try
            {
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParametros, ref OwnerData);
                // Params is set to an empty string before returning, so the caller gets that back
                // and not the array that went to the service by ref.
                Params = "";
                return obj;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParametros, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParametros, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] lParametros;

            // This cast runs before the try, so a Data value that is neither DBNull nor an object
            // array raises InvalidCastException straight to the caller instead of a COMException.
            if (!(Data is DBNull))
            {
                lParametros = (object[])Data;
            }
            else
            {
                lParametros = new object[1];
                lParametros[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, lParametros);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, lParametros);
            }
            catch (TimeoutException ex)
            {
                // Unlike AS_ApplyUpdates, a timeout here only reports the inactivity text and
                // leaves the channel as it is.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as AS_DataRequest, AS_GetParams and AS_RowRequest: it repeats
        /// once after a reconnect for a dropped link and only reports a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This is the only IAppServer member that never reconnects. A dropped link becomes a
        /// COMException with the link's message, and later calls keep using the same channel until
        /// something calls Set_Appserver.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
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
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel from g_host and g_port, then signs in again with the saved
        /// g_data_in. A login result of 1, which ProgramLogin also returns when the link fails,
        /// stops the caller's retry with the login's error text. Any other result lets the retry go
        /// ahead.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #endregion

        #region IKNmPrgco Members

        /// <summary>
        /// The values are stored before the channel is built so that InicializaServer can rebuild
        /// the same connection after a failure. Each call aborts the previous channel before
        /// replacing it.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Abort rather than Close, because the old channel may be faulted, and Close on a
            // faulted WCF channel throws.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<IProgramService>(host, port).Channel;
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so even input that fails the cast replaces the data
                // InicializaServer will replay.
                g_data_in = p_data_in;
                object[] vDATOSIN = (object[])p_data_in;

                object[] vDATOSOUT;
                int vRetorno = com.ProgramLogin(vDATOSIN, out vDATOSOUT, out p_txtError);
                p_data_out = vDATOSOUT;
                return vRetorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Link failures are not thrown. They return 1, the failure that InicializaServer
                // rejects, with the message in p_txtError and p_data_out set to 0.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                // Any other failure, including an InvalidCastException when p_data_in is not an
                // object array, is rethrown with its message only, without the type name most
                // other members add.
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] vDATOSIN;
            // DBNull is sent as { "" }. Any other value that is not an object array fails this
            // cast before the try and reaches the caller as an InvalidCastException.
            if (pDataIN is DBNull)
            {
                vDATOSIN = new object[1];
                vDATOSIN[0] = "";
            }
            else
            {
                vDATOSIN = (object[])pDataIN;
            }

            try
            {
                object[] vDATOSOUT;
                int vRetorno = com.Generic(vDATOSIN, out vDATOSOUT);
                pDataOUT = vDATOSOUT;
                return vRetorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A dropped link is not retried here, unlike in EjecutarSQL. Both link failures
                // report the inactivity text with no separator after the type name.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This member and the four after it never reconnect. Each reports link failures with two
        /// spaces between the type name and the inactivity text.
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
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // The cast is inside the try, so a value that is not an object array is reported
                // as a COMException starting with InvalidCastException's type name.
                object[] pArrProg = (object[])pArrPrograma;
                object[] vDATOSOUT;
                com.BuscarPathProgramaArreglo(pArrProg, pStParams, pStTipUsua, pStCodUsua, out vDATOSOUT);
                pDataOUT = vDATOSOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                object[] vDATOSIN = (object[])pDataIN;
                return com.GenerarRMT(vDATOSIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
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
                // As in GenerarRMT, a bad input fails the cast inside the try and is reported
                // through the catch-all clause.
                object[] vDATOSIN = (object[])pDataIN;
                com.AsignaEmpresa(vDATOSIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // A failed cast here is reported through the catch-all clause, so it never reaches
                // the reconnect path below.
                object[] vDATOSIN = (object[])pDataIN;

                object[] vDATOSOUT;
                int vRetorno = com.EjecutarSQL(vDATOSIN, out vDATOSOUT, out pStError);
                pDataOUT = vDATOSOUT;
                return vRetorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // SQL execution reconnects on either a dropped link or a timeout, and repeats once
                // only after a dropped link, since after a timeout the server may already have run
                // the statement. The input is cast again because the variables from the try block
                // are not in scope here.
                InicializaServer();
                object[] vDATOSIN = (object[])pDataIN;

                object[] vDATOSOUT;
                int vRetorno = com.EjecutarSQL(vDATOSIN, out vDATOSOUT, out pStError);
                pDataOUT = vDATOSOUT;
                return vRetorno;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        
        
        #region IDisposable Members
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // A faulted channel is aborted because Close would throw on it; any other state is
                // closed, which ends the session normally.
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
        #endregion
    }
}
