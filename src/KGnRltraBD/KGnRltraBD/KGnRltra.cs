/*
 * Exposes a remote service to COM clients by forwarding each call, the AS_ data-provider calls and
 * the IKGnRltra operations alike, through one channel created in Set_Appserver. Callers must call
 * Set_Appserver first and usually ProgramLogin next, since both store the endpoint and login input
 * that InicializaServer reuses. Incoming variants are converted to object arrays, and several
 * methods map DBNull to a one-element array holding an empty string. Service faults and other
 * errors are rethrown as COMException, while for some calls a communication failure or timeout
 * triggers a reconnect, a replayed login and a single retry.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KGnRltraBD.ServiceReference;
using Midas;

namespace KGnRltraBD {
  /// <summary>
  /// The fixed Guid and ProgId let COM clients create the class by name, and AutoDual exposes its
  /// public members through a dual class interface alongside IKGnRltra.
  /// </summary>
  [ComVisible(true)]
  [Guid("56C86202-E416-4301-B13F-0940E0F36B74"), ProgId("KGnRltraBD.KGnRltra")]
  [ClassInterface(ClassInterfaceType.AutoDual)]
  public class KGnRltra : IKGnRltra, IAppServer, IDisposable {
    /// <summary>
    /// Service proxy: null until Set_Appserver runs, and replaced each time InicializaServer
    /// reconnects.
    /// </summary>
    private IKGnRltraWCF com;
    /// <summary>
    /// Last input passed to ProgramLogin, kept so InicializaServer can log in again on a new
    /// channel.
    /// </summary>
    private object g_data_in;
    private object g_data_out;
    /// <summary>
    /// Error text from the replayed login, used as the COMException message when that login returns
    /// 1.
    /// </summary>
    private string g_Txterror;
    /// <summary>
    /// Appended right after the exception type name, with no separator in some methods and two
    /// spaces in others.
    /// </summary>
    private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    /// <summary>
    /// Address and service from the last Set_Appserver call, reused when reconnecting.
    /// </summary>
    private string g_address;
    private string g_service;

    /// <summary>
    /// Parameterless so COM can create the object; no channel exists until Set_Appserver is called.
    /// </summary>
    public KGnRltra() {

    }

    /// <summary>
    /// Rebuilds the channel from the stored endpoint and replays the last login on it; the contract
    /// requires a session, so a new channel has not seen the earlier login. A return of 1 throws
    /// COMException with the server's text, but a communication failure or timeout inside
    /// ProgramLogin returns 0 and does not throw, so the caller's retry still runs.
    /// </summary>
    private void InicializaServer() {
      Set_Appserver(this.g_address, this.g_service);
      int ret;

      ret = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
      if (ret == 1) {
        throw new COMException(g_Txterror);
      }
    }

    public void Set_Appserver(string address, string service) {
      // The endpoint is stored before the proxy is created so InicializaServer can rebuild it with
      // the same values.
      g_address = address;
      g_service = service;
      com = new KactusDiscovery.ServiceWrapper<IKGnRltraWCF>(address, service).Channel;
    }

    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {
      object resultado;
      try {
        resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        // A null result becomes DBNull.Value so the COM caller receives a null variant rather than
        // an empty one.
        if (resultado == null) {
          return DBNull.Value;
        }
        else {
          return resultado;
        }

      }
      catch (FaultException ex) {
        // FaultException derives from CommunicationException, so catching it first keeps
        // server-side faults from triggering a reconnect; they surface with the server's message
        // only.
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException ex) {
        // Reconnect and retry once; the retry runs outside the try, so a second failure reaches
        // the caller as the raw exception rather than a COMException.
        InicializaServer();
        resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        if (resultado == null) {
          return DBNull.Value;
        }
        else {
          return resultado;
        }
      }
      catch (TimeoutException e) {
        InicializaServer();
        resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
        if (resultado == null) {
          return DBNull.Value;
        }
        else {
          return resultado;
        }
      }
      catch (Exception ex) {
        // Any other error keeps its full type name in the message, joined directly to the text.
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
      }
    }

    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData) {
      // A null command becomes an empty string, and a DBNull parameter becomes an empty string
      // that is then wrapped like any other scalar.
      if (CommandText == null) {
        CommandText = "";
      }

      if (Params is DBNull) {
        Params = "";
      }

      object[] ParamsArray;

      // The service takes an array, so a non-array value is wrapped: Params = 5 is sent as {5},
      // and DBNull as a one-element array holding an empty string.
      if (Params is object[]) {
        ParamsArray = (object[])Params;
      }
      else {
        ParamsArray = new object[1];
        ParamsArray[0] = Params;
      }

      object result;
      try {
        result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsArray, ref OwnerData);

        // Params is reset to an empty string after the call; the array the service returns through
        // ParamsArray is not copied back to the caller.
        Params = "";

        return result;
      }

      catch (FaultException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException e) {
        InicializaServer();

        object result1;
        result1 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsArray, ref OwnerData);
        Params = "";
        return result1;
      }
      catch (TimeoutException e) {
        InicializaServer();

        object result1;
        result1 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsArray, ref OwnerData);
        Params = "";
        return result1;
      }
      catch (Exception ex) {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    public object AS_DataRequest(string ProviderName, object Data) {
      object[] arreglo;
      // The cast runs outside the try, so a non-null Data that is neither DBNull nor an object
      // array fails with an unwrapped InvalidCastException.
      if (!(Data is DBNull)) {
        arreglo = (object[])Data;
      }
      else {
        arreglo = new object[1];
        arreglo[0] = "";
      }
      try {
        return com.AS_DataRequest(ProviderName, arreglo);
      }
      catch (FaultException ex) {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException e) {
        // Only communication failures are retried here; a timeout is reported with the inactivity
        // message instead.
        InicializaServer();
        return com.AS_DataRequest(ProviderName, arreglo);
      }
      catch (TimeoutException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
      }
      catch (Exception ex) {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    /// <summary>
    /// Same handling as AS_DataRequest without argument conversion: one reconnect and retry on a
    /// communication failure, the inactivity message on timeout.
    /// </summary>
    public object AS_GetProviderNames() {

      try {
        return com.AS_GetProviderNames();
      }
      catch (FaultException ex) {
        throw new COMException(ex.Message);
      }
      catch (CommunicationException e) {
        InicializaServer();
        return com.AS_GetProviderNames();
      }      
      catch (TimeoutException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
      }
      catch (Exception ex) {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    public object AS_GetParams(string ProviderName, ref object OwnerData) {

      try {
        return com.AS_GetParams(ProviderName, ref OwnerData);
      }
      catch (FaultException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.Message);

      }
      catch (CommunicationException e) {
        InicializaServer();
        return com.AS_GetParams(ProviderName, ref OwnerData);
      }      
      catch (TimeoutException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
      }
      catch (Exception ex) {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
      }
    }

    /// <summary>
    /// Row is passed to the service unconverted, unlike Data in AS_DataRequest.
    /// </summary>
    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {

      try {
        return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
      }
      catch (FaultException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException e) {
        InicializaServer();
        return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
      }      
      catch (TimeoutException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
      }
      catch (Exception ex) {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
      }
    }

    /// <summary>
    /// The only AS_ member that never reconnects: a communication failure is rethrown with its own
    /// message, a timeout with the inactivity message.
    /// </summary>
    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {

      try {
        com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
      }
      catch (FaultException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }      
      catch (TimeoutException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + MensajeInactividad);
      }
      catch (Exception ex) {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
      }
    }

    #region IKGnRltra Members

    /// <summary>
    /// Logs in over the current channel and records the input for later replays; the assignment
    /// precedes the cast, so even input that fails the cast is stored.
    /// </summary>
    public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError) {

      try {
        g_data_in = p_data_in;
        object[] p_array = (object[])p_data_in;
        object[] p_array2;
        int ret = com.ProgramLogin(p_array, out p_array2, out p_txtError);
        p_data_out = p_array2;

        return ret;
      }
      catch (FaultException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException e) {
        // On a communication failure or timeout, returns 0 with a boxed 0 as output and the
        // exception text as error instead of throwing; InicializaServer throws only on 1, so these
        // paths let its caller's retry proceed.
        p_data_out = 0;
        p_txtError = e.Message;
        return 0;
      }      
      catch (TimeoutException ex) {
        p_data_out = 0;
        p_txtError = ex.Message;
        return 0;
      }
      catch (Exception ex) {
        // Input that is not an object array lands here as InvalidCastException, reported with its
        // message only.
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
    }

    public int Generic(object pDataIN, out object pDataOUT) {
      object[] array;
      // DBNull becomes a one-element array holding an empty string; any other non-array value
      // fails the cast outside the try and is not wrapped.
      if (pDataIN is DBNull) {
        array = new object[1];
        array[0] = "";
      }
      else {
        array = (object[])pDataIN;
      }
      try {
        object[] array2;
        int result = com.Generic(array, out array2);
        pDataOUT = array2;
        return result;
      }
      catch (FaultException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException e) {
        // Generic never reconnects; both transport failures are reported with the inactivity
        // message.
        throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
      }
      catch (TimeoutException e) {
        throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
      }
      catch (Exception ex) {
        throw new COMException(ex.GetType().FullName + ex.Message);
      }
    }

    #endregion

    #region IKGnRltra Members

    /// <summary>
    /// Returns the server's date and time; failures are not retried, and the type name is joined to
    /// the text with two spaces.
    /// </summary>
    public DateTime BuscarFechaServidor() {
      try {
        return com.BuscarFechaServidor();
      }
      catch (FaultException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException e) {

        throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
      }      
      catch (TimeoutException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
      }
      catch (Exception ex) {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    #endregion

    #region IKGnRltra Members

    public void ActualizarSalidas(string pStCodProg) {
      try {
        com.ActualizarSalidas(pStCodProg);
      }
      catch (FaultException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException e) {

        throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
      }      
      catch (TimeoutException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
      }
      catch (Exception ex) {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    #endregion IKGnRltra Members

    #region IKGnRltra Members

    /// <summary>
    /// The cast is inside the try, so input that is not an object array is reported as a
    /// COMException naming InvalidCastException; GenerarRMT and AsignaEmpresa behave the same way.
    /// </summary>
    public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT) {
      try {
        object[] p_arrPrograma = (object[])pArrPrograma;
        object[] p_DataOUT;
        com.BuscarPathProgramaArreglo(p_arrPrograma, pStParams, pStTipUsua, pStCodUsua, out p_DataOUT);
        pDataOUT = p_DataOUT;
      }
      catch (FaultException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException e) {
        throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
      }      
      catch (TimeoutException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
      }
      catch (Exception ex) {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    #endregion IKGnRltra Members

    #region IKGnRltra Members

    public int GenerarRMT(object pDataIN) {
      try {
        object[] p_array = (object[])pDataIN;
        return com.GenerarRMT(p_array);
      }
      catch (FaultException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException e) {

        throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
      }      
      catch (TimeoutException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
      }
      catch (Exception ex) {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    #endregion IKGnRltra Members

    #region IKGnRltra Members

    public void AsignaEmpresa(object pDataIN) {
      try {
        object[] p_array = (object[])pDataIN;
        com.AsignaEmpresa(p_array);
      }
      catch (FaultException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }      
      catch (CommunicationException e) {
        throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
      }      
      catch (TimeoutException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + MensajeInactividad);
      }
      catch (Exception ex) {
        throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
      }
    }

    #endregion IKGnRltra Members

    #region IKGnRltra Members

    /// <summary>
    /// Returns the service's result code, output array and error text; on a communication failure
    /// or timeout it reconnects, replays the login and recasts the input for one retry.
    /// </summary>
    public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError) {
      try {
        object[] array2;
        object[] array = (object[])pDataIN;
        int result = com.EjecutarSQL(array, out array2, out pStError);
        pDataOUT = array2;
        return result;
      }
      catch (FaultException ex) {
        throw new System.Runtime.InteropServices.COMException(ex.Message);
      }
      catch (CommunicationException e) {
        InicializaServer();

        object[] array2;
        object[] array = (object[])pDataIN;
        int result = com.EjecutarSQL(array, out array2, out pStError);
        pDataOUT = array2;
        return result;
      }
      catch (TimeoutException e) {
        InicializaServer();

        object[] array2;
        object[] array = (object[])pDataIN;
        int result = com.EjecutarSQL(array, out array2, out pStError);
        pDataOUT = array2;
        return result;
      }
      catch (Exception ex) {
        throw new COMException(ex.GetType().FullName + "  " + ex.Message);
      }

    }
    #endregion IKGnRltra Members

    private void OnChannelFaulted(object sender, EventArgs e) {
    }

    /// <summary>
    /// A faulted channel is aborted because Close on a faulted WCF channel throws; otherwise it is
    /// closed normally, using the IClientChannel that WCF channel proxies implement.
    /// </summary>
    public void Dispose() {

      if (com != null) {
        if (((IClientChannel)com).State == CommunicationState.Faulted) {
          ((IClientChannel)com).Abort();
        }
        else {
          ((IClientChannel)com).Close();
        }
      }
    }

  }
}
