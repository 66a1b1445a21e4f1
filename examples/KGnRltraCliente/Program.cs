// What the Delphi client does: creates KGnRltra, connects, logs in and calls the providers.
// Arguments: address service user password provider value...
using System;
using System.Linq;
using KGnRltraBD;

// Only 1 means a rejected login. An unreachable server also gives 0, with the address in error.
KGnRltra kactus = new KGnRltra();
kactus.Set_Appserver(args[0], args[1]);
object datos;
string error;
int ret = kactus.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
Console.WriteLine("ProgramLogin: " + ret);
if (ret == 1) {
  Console.WriteLine(error);
  kactus.Dispose();
  return;
}
Console.WriteLine("BuscarFechaServidor: " + kactus.BuscarFechaServidor());

int errores, registros;
object owner = null, parametros = DBNull.Value;
// The delta is an array of rows, so the remaining arguments travel as one row.
kactus.AS_ApplyUpdates(args[4], new object[] { args.Skip(5).ToArray<object>() }, 0, out errores, ref owner);
object[] filas = (object[])kactus.AS_GetRecords(args[4], -1, out registros, 0, "", ref parametros, ref owner);
Console.WriteLine(args[4] + ": " + registros + " filas");
foreach (object[] fila in filas) {
  Console.WriteLine(string.Join(", ", fila));
}
kactus.Dispose();
