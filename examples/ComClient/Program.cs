// Does the COM client's part once: creates the adapter, connects, logs in, stores and reads rows.
// Usage: dotnet run --project examples/ComClient -- HOST PORT USER PASSWORD
using System;
using ComServiceBridge;

using var adapter = new AppServerComAdapter();
adapter.Set_Appserver(args[0], args[1]);

int login = adapter.ProgramLogin(new object[] { args[2], args[3] }, out object dataOut, out string error);
Console.WriteLine($"ProgramLogin: {login} {Show(dataOut)} {error}");
// With no server the adapter gives 0 and puts the connection error in error, so both must be
// checked.
if (login != 0 || error != "")
    return;

object ownerData = null;
object result = adapter.AS_ApplyUpdates("Clientes", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, -1, out int errors, ref ownerData);
Console.WriteLine($"AS_ApplyUpdates: {Show(result)}, errors {errors}");

object parameters = DBNull.Value;
object records = adapter.AS_GetRecords("Clientes", -1, out int recsOut, 0, null, ref parameters, ref ownerData);
Console.WriteLine($"AS_GetRecords: {recsOut} rows {Show(records)}");

Console.WriteLine($"BuscarFechaServidor: {adapter.BuscarFechaServidor()}");

// Prints nested arrays recursively, so the stored rows show as [[1, Ana], [2, Luis]].
static string Show(object value) => value is object[] items ? "[" + string.Join(", ", Array.ConvertAll(items, Show)) + "]" : $"{value}";
