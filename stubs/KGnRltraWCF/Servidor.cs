// Stand-in for the Kactus application server (contract IKGnRltraWCF), which can't be had here. It keeps the
// providers' tables in memory and answers each operation plainly from its input. Mono's WCF formatter ignores
// ServiceKnownType, so it reads and writes the message bodies itself with DataContractSerializer.
// Run with Mono: KGnRltraWCF.exe host:port service
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using KGnRltraBD.ServiceReference;

namespace KGnRltraWCF {
  [ServiceContract(Namespace = Servidor.Ns, SessionMode = SessionMode.Required)]
  public interface IMensajes {
    [OperationContract(Action = "*", ReplyAction = "*")]
    Message Procesar(Message pMensaje);
  }

  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
  public class Servidor : IMensajes, IKGnRltraWCF {
    public const string Ns = "http://kactus";
    private static readonly Dictionary<string, List<object>> g_tablas = new Dictionary<string, List<object>>();
    private bool g_logueado;
    private object[] g_params;

    public static void Main(string[] args) {
      string direccion = "net.tcp://" + args[0] + "/" + args[1];
      ServiceHost host = new ServiceHost(typeof(Servidor));
      host.AddServiceEndpoint(typeof(IMensajes), new NetTcpBinding(SecurityMode.None), direccion);
      host.Open();
      Console.WriteLine("KGnRltraWCF escuchando en " + direccion);
      Console.In.ReadToEnd();
      host.Close();
    }

    public Message Procesar(Message pMensaje) {
      string action = pMensaje.Headers.Action;
      string nombre = action.Substring(action.LastIndexOf('/') + 1);
      MessageVersion version = pMensaje.Version;
      try {
        MethodInfo metodo = typeof(IKGnRltraWCF).GetMethod(nombre);
        ParameterInfo[] parametros = metodo.GetParameters();
        object[] valores = new object[parametros.Length];
        XmlDictionaryReader lector = pMensaje.GetReaderAtBodyContents();
        lector.ReadStartElement(nombre, Ns);
        for (int i = 0; i < parametros.Length; i++) {
          if (!parametros[i].IsOut) {
            valores[i] = Serializador(Tipo(parametros[i]), parametros[i].Name).ReadObject(lector);
          }
        }
        if (nombre != "ProgramLogin" && !g_logueado) {
          throw new Exception("La sesion no ha iniciado con ProgramLogin");
        }
        object resultado;
        lock (g_tablas) {
          resultado = metodo.Invoke(this, valores);
        }
        return Message.CreateMessage(version, action + "Response", new Cuerpo(escritor => {
          escritor.WriteStartElement(nombre + "Response", Ns);
          if (metodo.ReturnType != typeof(void)) {
            Serializador(metodo.ReturnType, nombre + "Result").WriteObject(escritor, resultado);
          }
          for (int i = 0; i < parametros.Length; i++) {
            if (parametros[i].ParameterType.IsByRef) {
              Serializador(Tipo(parametros[i]), parametros[i].Name).WriteObject(escritor, valores[i]);
            }
          }
          escritor.WriteEndElement();
        }));
      }
      catch (Exception ex) {
        string texto = ex is TargetInvocationException ? ex.InnerException.Message : ex.Message;
        return Message.CreateMessage(version, MessageFault.CreateFault(FaultCode.CreateSenderFaultCode(null), texto), action + "Fault");
      }
    }

    private static Type Tipo(ParameterInfo parametro) {
      return parametro.ParameterType.IsByRef ? parametro.ParameterType.GetElementType() : parametro.ParameterType;
    }

    private static DataContractSerializer Serializador(Type tipo, string nombre) {
      return new DataContractSerializer(tipo, nombre, Ns, new[] { typeof(object[]) });
    }

    private class Cuerpo : BodyWriter {
      private readonly Action<XmlDictionaryWriter> g_escribir;

      public Cuerpo(Action<XmlDictionaryWriter> escribir) : base(true) {
        g_escribir = escribir;
      }

      protected override void OnWriteBodyContents(XmlDictionaryWriter writer) {
        g_escribir(writer);
      }
    }

    private static List<object> Tabla(string ProviderName) {
      if (!g_tablas.ContainsKey(ProviderName)) {
        throw new Exception("No existe el proveedor " + ProviderName);
      }
      return g_tablas[ProviderName];
    }

    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {
      if (!g_tablas.ContainsKey(ProviderName)) {
        g_tablas[ProviderName] = new List<object>();
      }
      g_tablas[ProviderName].AddRange((object[])Delta);
      ErrorCount = 0;
      return null;
    }

    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData) {
      List<object> tabla = Tabla(ProviderName);
      object[] filas = (Count == -1 ? tabla : tabla.Take(Count)).ToArray();
      g_params = Params;
      RecsOut = filas.Length;
      return filas;
    }

    public object AS_DataRequest(string ProviderName, object[] Data) {
      Tabla(ProviderName);
      return Data;
    }

    public object AS_GetProviderNames() {
      return g_tablas.Keys.ToArray<object>();
    }

    public object AS_GetParams(string ProviderName, ref object OwnerData) {
      Tabla(ProviderName);
      return g_params;
    }

    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
      Tabla(ProviderName);
      return Row;
    }

    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
      Tabla(ProviderName).Clear();
    }

    public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError) {
      pDataOUT = null;
      pStError = null;
      if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string)) {
        pStError = "Usuario no valido";
        return 1;
      }
      g_logueado = true;
      pDataOUT = pDataIN;
      return 0;
    }

    public int Generic(object[] pDataIN, out object[] pDataOUT) {
      pDataOUT = pDataIN;
      return 0;
    }

    public DateTime BuscarFechaServidor() {
      return DateTime.Now;
    }

    public void ActualizarSalidas(string pStCodProg) {
      Console.WriteLine("ActualizarSalidas " + pStCodProg);
    }

    public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT) {
      pDataOUT = pArrPrograma;
    }

    public int GenerarRMT(object[] pDataIN) {
      return pDataIN.Length;
    }

    public void AsignaEmpresa(object[] pDataIN) {
      Console.WriteLine("AsignaEmpresa " + string.Join(", ", pDataIN));
    }

    public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError) {
      pDataOUT = null;
      pStError = null;
      if (string.IsNullOrEmpty(pDataIN[0] as string)) {
        pStError = "La sentencia SQL esta vacia";
        return 1;
      }
      pDataOUT = pDataIN;
      return 0;
    }
  }
}
