/*
 * Runs KGnRltra end to end against the in-memory server that the Servidor fixture starts, and all
 * tests of this class share that one fixture. Nuevo only points a client at the server. Conectar
 * also logs in, which the server needs before any other call. Filas reads a provider's rows and
 * checks that the reported count matches them. The server keeps its tables by provider name across
 * sessions, so each test that writes uses its own provider. Reiniciar drops every session and
 * table, which the reconnection and disposal tests use.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KGnRltraBD.Tests {
  public class KGnRltraTests : IClassFixture<Servidor> {
    private readonly Servidor g_servidor;
    /// <summary>
    /// The test expects this text at the end of the COMException message when BuscarFechaServidor
    /// is called after the server has restarted.
    /// </summary>
    private readonly string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

    public KGnRltraTests(Servidor servidor) {
      g_servidor = servidor;
    }

    private KGnRltra Nuevo() {
      KGnRltra kactus = new KGnRltra();
      kactus.Set_Appserver(g_servidor.Direccion, "KGnRltraWCF");
      return kactus;
    }

    private KGnRltra Conectar() {
      KGnRltra kactus = Nuevo();
      object datos;
      string error;
      Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
      return kactus;
    }

    /// <summary>
    /// Passes a null CommandText and a fresh null owner. parametros is by reference because the
    /// client may replace its value, as the reading test checks.
    /// </summary>
    private static object[] Filas(KGnRltra kactus, string proveedor, int cantidad, ref object parametros) {
      int registros;
      object owner = null;
      object[] filas = (object[])kactus.AS_GetRecords(proveedor, cantidad, out registros, 0, null, ref parametros, ref owner);
      Assert.Equal(filas.Length, registros);
      return filas;
    }

    [Fact]
    public void Set_Appserver_abre_la_sesion_y_ProgramLogin_entra() {
      KGnRltra kactus = new KGnRltra();
      kactus.Set_Appserver(g_servidor.Direccion, "KGnRltraWCF");
      object[] entrada = { "ana", "clave" };
      object datos;
      string error;
      // On success the server echoes pDataIN as pDataOUT and leaves the error null.
      Assert.Equal(0, kactus.ProgramLogin(entrada, out datos, out error));
      Assert.Equal(entrada, datos);
      Assert.Null(error);
    }

    [Fact]
    public void ProgramLogin_rechazado_o_sin_servidor_devuelve_el_error() {
      KGnRltra kactus = Nuevo();
      object datos;
      string error;
      Assert.Equal(1, kactus.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
      Assert.Equal("Usuario no valido", error);

      // With nothing listening on this port, the client is expected to return 0 with datos set to
      // 0 and the connection error text in error, and not to throw.
      kactus.Set_Appserver("localhost:" + Servidor.PuertoLibre(), "KGnRltraWCF");
      Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
      Assert.Equal(0, datos);
      Assert.Contains("net.tcp://localhost", error);
    }

    [Fact]
    public void Proveedor_lee_registros_parametros_nombres_y_filas() {
      KGnRltra kactus = Conectar();
      // The rows mix int, string, decimal and DateTime, so each of these types must come back
      // equal after the round trip.
      object[] fila1 = { 1, "Ana Perez", 1500.50m, new DateTime(2026, 1, 2) };
      object[] fila2 = { 2, "Luis Gomez", 2100m, new DateTime(2025, 7, 30) };
      int errores;
      object owner = null;
      kactus.AS_ApplyUpdates("Lectura", new object[] { fila1, fila2 }, 0, out errores, ref owner);

      object parametros = new object[] { "p1", 7 };
      // Count 1 returns only the first row. Afterwards parametros is expected to hold an empty
      // string, whatever was sent, and AS_GetParams then gives an array holding that empty string.
      Assert.Equal(new object[] { fila1 }, Filas(kactus, "Lectura", 1, ref parametros));
      Assert.Equal("", parametros);
      // Count -1 returns the whole table.
      Assert.Equal(new object[] { fila1, fila2 }, Filas(kactus, "Lectura", -1, ref parametros));
      Assert.Equal(new object[] { "", }, kactus.AS_GetParams("Lectura", ref owner));
      Assert.Contains("Lectura", (object[])kactus.AS_GetProviderNames());
      // On this server, AS_RowRequest and AS_DataRequest echo their argument once the provider
      // exists.
      Assert.Equal(fila2, kactus.AS_RowRequest("Lectura", fila2, 1, ref owner));
      Assert.Equal(fila1, kactus.AS_DataRequest("Lectura", fila1));
    }

    [Fact]
    public void Proveedor_escribe_con_ApplyUpdates_y_vacia_con_Execute() {
      KGnRltra kactus = Conectar();
      // errores starts at -1, so the later assertion shows that the out value really was set to 0.
      int errores = -1;
      object owner = null, parametros = DBNull.Value;
      // The server returns null from AS_ApplyUpdates, and the client is expected to hand that back
      // as DBNull.Value.
      Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("Escritura", new object[] { new object[] { 1, "Ana" } }, 0, out errores, ref owner));
      Assert.Equal(0, errores);
      Assert.Single(Filas(kactus, "Escritura", -1, ref parametros));
      // On this server, AS_Execute empties the provider's table whatever the command text is.
      kactus.AS_Execute("Escritura", "DELETE", ref parametros, ref owner);
      Assert.Empty(Filas(kactus, "Escritura", -1, ref parametros));
    }

    [Fact]
    public void DBNull_se_envia_como_vacio() {
      KGnRltra kactus = Conectar();
      int errores;
      object owner = null, parametros = DBNull.Value, salida;
      // An empty delta creates the provider with no rows, so the calls on Vacio below don't fault
      // with an unknown provider.
      kactus.AS_ApplyUpdates("Vacio", new object[0], 0, out errores, ref owner);
      Filas(kactus, "Vacio", -1, ref parametros);
      // DBNull.Value, whether sent as parametros, to AS_DataRequest or to Generic, is expected to
      // reach the server as an array with one empty string, which the server echoes back.
      Assert.Equal(new object[] { "" }, kactus.AS_GetParams("Vacio", ref owner));
      Assert.Equal(new object[] { "" }, kactus.AS_DataRequest("Vacio", DBNull.Value));
      Assert.Equal(0, kactus.Generic(DBNull.Value, out salida));
      Assert.Equal(new object[] { "" }, salida);
    }

    [Fact]
    public void Generic_devuelve_la_respuesta_del_servidor() {
      KGnRltra kactus = Conectar();
      // The nested array and the decimal check that nested object arrays survive the round trip
      // unchanged.
      object[] entrada = { "CONSULTA", new object[] { 1, 2.5m } };
      object salida;
      Assert.Equal(0, kactus.Generic(entrada, out salida));
      Assert.Equal(entrada, salida);
    }

    [Fact]
    public void BuscarFechaServidor_devuelve_el_reloj_del_servidor() {
      // The server runs on this machine, so its clock only has to fall within an hour of the local
      // one.
      Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1));
    }

    [Fact]
    public void Administracion_de_programas_llega_al_servidor() {
      KGnRltra kactus = Conectar();
      // ActualizarSalidas and AsignaEmpresa return nothing, so the test checks that they arrived
      // through the server's console output, which Imprimio waits for. AsignaEmpresa joins its
      // items with ", ".
      kactus.ActualizarSalidas("KGN0042");
      Assert.True(g_servidor.Imprimio("ActualizarSalidas KGN0042"));
      kactus.AsignaEmpresa(new object[] { "EMP9", 3 });
      Assert.True(g_servidor.Imprimio("AsignaEmpresa EMP9, 3"));
      object[] programa = { "KGN0042", "Nomina" };
      object ruta;
      // The server echoes the program array as the path, and GenerarRMT returns the input length,
      // so three items give 3.
      kactus.BuscarPathProgramaArreglo(programa, "", "A", "ana", out ruta);
      Assert.Equal(programa, ruta);
      Assert.Equal(3, kactus.GenerarRMT(new object[] { "a", "b", "c" }));
    }

    [Fact]
    public void EjecutarSQL_devuelve_datos_o_el_error() {
      KGnRltra kactus = Conectar();
      object[] entrada = { "SELECT 1" };
      object salida;
      string error;
      // A non-empty first item is echoed back with 0. An empty one gives 1 and the server's
      // message.
      Assert.Equal(0, kactus.EjecutarSQL(entrada, out salida, out error));
      Assert.Equal(entrada, salida);
      Assert.Equal(1, kactus.EjecutarSQL(new object[] { "" }, out salida, out error));
      Assert.Equal("La sentencia SQL esta vacia", error);
    }

    [Fact]
    public void Fallas_del_servidor_son_COMException_con_su_texto() {
      object owner = null, salida;
      // A server fault reaches the caller as a COMException whose message is the fault text. Two
      // cases are checked: an unknown provider, and a call on a fresh client made before
      // ProgramLogin.
      Assert.Equal("No existe el proveedor Ninguno", Assert.Throws<COMException>(() => Conectar().AS_GetParams("Ninguno", ref owner)).Message);
      Assert.Equal("La sesion no ha iniciado con ProgramLogin", Assert.Throws<COMException>(() => Nuevo().Generic(new object[] { 1 }, out salida)).Message);
    }

    [Fact]
    public void Tras_reiniciar_el_servidor_reconecta_o_avisa_la_inactividad() {
      // The restart ends all three sessions and drops every table. Without the test logging in
      // again, AS_ApplyUpdates is expected to succeed and recreate Reconexion, and EjecutarSQL to
      // succeed too, while BuscarFechaServidor must fail with the inactivity message.
      KGnRltra aplica = Conectar(), sql = Conectar(), fecha = Conectar();
      g_servidor.Reiniciar();
      int errores;
      object owner = null, salida;
      string error;
      Assert.Equal(DBNull.Value, aplica.AS_ApplyUpdates("Reconexion", new object[] { new object[] { 1 } }, 0, out errores, ref owner));
      Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
      Assert.EndsWith(MensajeInactividad, Assert.Throws<COMException>(() => fecha.BuscarFechaServidor()).Message);
    }

    [Fact]
    public void Dispose_cierra_el_canal_o_lo_aborta_si_fallo() {
      // After Dispose, a healthy client must fail later calls with a COMException that names
      // ObjectDisposedException. The second client is left with a faulted channel, and its Dispose
      // must then not throw.
      KGnRltra sano = Conectar(), fallido = Conectar();
      sano.Dispose();
      Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => sano.BuscarFechaServidor()).Message);
      g_servidor.Reiniciar();
      // the first call finds the session closed, the second the connection reset, which faults the channel
      Assert.Throws<COMException>(() => fallido.BuscarFechaServidor());
      Assert.Throws<COMException>(() => fallido.BuscarFechaServidor());
      fallido.Dispose();
    }

    [Fact]
    public void KGnRltra_es_visible_para_COM_con_su_ProgId() {
      Type tipo = typeof(KGnRltra);
      // Checks the COM registration: the ProgId, the fixed class GUID, the AutoDual class
      // interface and a COM-visible IKGnRltra.
      Assert.Equal("KGnRltraBD.KGnRltra", ((ProgIdAttribute)Attribute.GetCustomAttribute(tipo, typeof(ProgIdAttribute))).Value);
      Assert.Equal("56C86202-E416-4301-B13F-0940E0F36B74", ((GuidAttribute)Attribute.GetCustomAttribute(tipo, typeof(GuidAttribute))).Value);
      Assert.Equal(ClassInterfaceType.AutoDual, ((ClassInterfaceAttribute)Attribute.GetCustomAttribute(tipo, typeof(ClassInterfaceAttribute))).Value);
      Assert.True(((ComVisibleAttribute)Attribute.GetCustomAttribute(typeof(IKGnRltra), typeof(ComVisibleAttribute))).Value);
    }
  }
}
