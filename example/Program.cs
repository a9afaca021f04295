// Does what a COM client (a Delphi program) does with KNmProarBD.KNmProar.
// Argument: the app server's host:port (the stand-in: stubs/AppServer).
using System;
using KNmProarBD;

using (var server = new KNmProar())
{
    server.Set_Appserver(args.Length > 0 ? args[0] : "127.0.0.1:8090", "KNmProarWCF");
    server.ProgramLogin(new object[] { "ADMIN", "secreto" }, out object login, out string error);
    // The login answer is an object[] of the user followed by the server's date.
    Console.WriteLine("login: " + string.Join(", ", (object[])login));

    server.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS EMPLEADOS (CODIGO, NOMBRE)" }, out _, out _);
    // Values fill the ? marks in order, so the rows are (1, Ana) and (2, Luis).
    server.EjecutarSQL(new object[] { "INSERT INTO EMPLEADOS VALUES (?, ?), (?, ?)", 1, "Ana", 2, "Luis" }, out _, out _);
    server.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS" }, out object rows, out error);
    foreach (object[] row in (object[])rows)
        Console.WriteLine("row: " + string.Join(", ", row));
}
