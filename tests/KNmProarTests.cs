using System;
using System.Linq;
using System.Runtime.InteropServices;
using KNmProarBD;

namespace Tests
{
    // Each operation of KNmProar, called as a COM client calls it, against the stand-in app server.
    public class KNmProarTests : IClassFixture<AppServerFixture>
    {
        readonly AppServerFixture server;
        object owner;

        public KNmProarTests(AppServerFixture server) => this.server = server;

        /// <summary>
        /// Asserts that EjecutarSQL returned 0 before casting its rows, so a database error fails
        /// the test here instead of as a null cast later.
        /// </summary>
        static object[] Sql(KNmProar client, params object[] sqlAndValues)
        {
            Assert.Equal(0, client.EjecutarSQL(sqlAndValues, out object rows, out string error));
            return (object[])rows;
        }

        /// <summary>
        /// Each test passes its own table name. The database is shared, and a second CREATE TABLE
        /// with the same name would fail.
        /// </summary>
        static KNmProar WithTable(KNmProar client, string table)
        {
            Sql(client, "CREATE TABLE " + table + " (ID PRIMARY KEY, NOMBRE)");
            Sql(client, "INSERT INTO " + table + " VALUES (1, 'Ana'), (2, 'Luis'), (3, 'Eva')");
            return client;
        }

        [Fact]
        public void ProgramLogin_RefusesAnEmptyUser_AndAnswersUserAndDate()
        {
            using var client = server.Connect();
            Assert.Equal(1, client.ProgramLogin(new object[] { "", "clave" }, out _, out string error));
            Assert.Contains("usuario", error);
            Assert.Equal(0, client.ProgramLogin(new object[] { "ANA", "clave" }, out object data, out _));
            Assert.Equal("ANA", ((object[])data)[0]);
            Assert.IsType<DateTime>(((object[])data)[1]);
        }

        [Fact]
        public void CallBeforeLogin_GivesTheServersFaultAsCOMException()
        {
            using var client = server.Connect();
            // The server's LoggedIn fault names ProgramLogin, and the test expects that text to
            // reach the COM client.
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void BuscarFechaServidor_GivesTheServersDate()
        {
            using var client = server.Login();
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQL_ReturnsTheRows_OrTheDatabaseError()
        {
            using var client = WithTable(server.Login(), "T_SQL");
            // The value 1 fills the single ? mark, so ID > 1 yields rows 2 and 3: Luis, then Eva.
            var rows = Sql(client, "SELECT NOMBRE FROM T_SQL WHERE ID > ? ORDER BY ID", 1);
            Assert.Equal(new[] { "Luis", "Eva" }, rows.Select(r => ((object[])r)[0]));
            // SQLite rejects "SELEC". The server turns the SqliteException into a FaultException,
            // and EjecutarSQL catches it and returns 1 with the message.
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELEC 1" }, out _, out string error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void AfterTheServerRestarts_NonRetryingCallsFail_AndEjecutarSQLReconnectsAndLogsInAgain_OrFailsWhenItCannot()
        {
            using var client = server.Login("LUIS");
            // The restart discards the server-side session and the whole in-memory database.
            server.Stop();
            server.Start();
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
            // SQLite returns the bound integer as a 64-bit value, hence 7L. The call succeeding
            // shows that EjecutarSQL opened a new session.
            Assert.Equal(7L, ((object[])Sql(client, "SELECT ?", 7)[0])[0]);
            client.Generic(new object[0], out object data);
            // Generic puts the session user first, so "LUIS" shows the new session logged in as
            // the earlier user.
            Assert.Equal("LUIS", ((object[])data)[0]);
            server.Stop();
            var lost = Record.Exception(() => client.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _));
            // The server is restarted before the assertion, so a failure here still leaves a
            // running server for the other tests.
            server.Start();
            Assert.IsType<COMException>(lost);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            var client = server.Login();
            client.Dispose();
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }

        [Fact]
        public void AS_GetRecords_LimitsToCount_AndFillsMarksFromParams()
        {
            using var client = WithTable(server.Login(), "P_REC");
            object parameters = DBNull.Value;
            // Count 2 keeps two of the three rows.
            Assert.Equal(2, ((object[])client.AS_GetRecords("P_REC", 2, out int recsOut, 0, null, ref parameters, ref owner)).Length);
            Assert.Equal(2, recsOut);
            parameters = new object[] { 2 };
            // Count -1 disables the limit. The 2 fills the ? mark, so ID >= 2 gives Luis and Eva.
            var rows = (object[])client.AS_GetRecords("P_REC", -1, out recsOut, 0, "SELECT NOMBRE FROM P_REC WHERE ID >= ?", ref parameters, ref owner);
            Assert.Equal(new[] { "Luis", "Eva" }, rows.Select(r => ((object[])r)[0]));
            Assert.Equal(2, recsOut);
            // The test requires the Params argument to come back as an empty string.
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_ApplyUpdates_CountsRefusedRows_AndGivesDBNullWhenAllGoIn()
        {
            using var client = WithTable(server.Login(), "P_UPD");
            // The server returns null when every row goes in. The test expects the client to
            // surface that as DBNull.Value.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("P_UPD", new object[] { new object[] { 4, "Rosa" } }, -1, out int errors, ref owner));
            Assert.Equal(0, errors);
            // MaxErrors -1 sets no limit. ID 1 breaks the primary key and is reported. ID 5 is
            // still inserted, making 3 + 1 + 1 = 5 rows.
            var messages = (object[])client.AS_ApplyUpdates("P_UPD", new object[] { new object[] { 1, "Otra" }, new object[] { 5, "Juan" } }, -1, out errors, ref owner);
            Assert.Equal(1, errors);
            Assert.Contains("UNIQUE", (string)messages[0]);
            Assert.Equal(5L, ((object[])Sql(client, "SELECT COUNT(*) FROM P_UPD")[0])[0]);
        }

        [Fact]
        public void AS_Execute_RunsTheCommandWithItsParams_AndFaultsOnADatabaseError()
        {
            using var client = WithTable(server.Login(), "P_EXE");
            object parameters = new object[] { "Lola", 2 };
            // The values fill the marks in order: NOMBRE = 'Lola' where ID = 2.
            client.AS_Execute("P_EXE", "UPDATE P_EXE SET NOMBRE = ? WHERE ID = ?", ref parameters, ref owner);
            Assert.Equal("Lola", ((object[])Sql(client, "SELECT NOMBRE FROM P_EXE WHERE ID = 2")[0])[0]);
            // Table NADA does not exist, so the database error must arrive as a COMException.
            Assert.Throws<COMException>(() => client.AS_Execute("P_EXE", "UPDATE NADA SET X = 1", ref parameters, ref owner));
        }

        [Fact]
        public void AS_GetProviderNames_And_AS_GetParams_DescribeTheTables()
        {
            using var client = WithTable(WithTable(server.Login(), "P_NOM1"), "P_NOM2");
            // The server joins the table names from sqlite_master with commas, so other tests'
            // tables appear here too.
            var names = ((string)client.AS_GetProviderNames()).Split(',');
            Assert.Contains("P_NOM1", names);
            Assert.Contains("P_NOM2", names);
            Assert.Equal(new object[] { "ID", "NOMBRE" }, (object[])client.AS_GetParams("P_NOM1", ref owner));
        }

        [Fact]
        public void AS_RowRequest_And_AS_DataRequest_FindRowsByTheirFirstColumn()
        {
            using var client = WithTable(server.Login(), "P_ROW");
            // Both requests match on the first column, ID. The integer 2 is read back as a long.
            Assert.Equal(new object[] { 2L, "Luis" }, (object[])client.AS_RowRequest("P_ROW", 2, 0, ref owner));
            // No row has ID 9, so FirstOrDefault yields null.
            Assert.Null(client.AS_RowRequest("P_ROW", 9, 0, ref owner));
            // IN (?, ?) with 1 and 3 matches two rows.
            Assert.Equal(2, ((object[])client.AS_DataRequest("P_ROW", new object[] { 1, 3 })).Length);
            Assert.Empty((object[])client.AS_DataRequest("P_ROW", DBNull.Value));
        }

        [Fact]
        public void AsignaEmpresa_SetsTheCompanyThatGenericAnswers()
        {
            using var client = server.Login();
            client.AsignaEmpresa(new object[] { "ACME" });
            Assert.Equal(0, client.Generic(new object[] { "x", 5 }, out object data));
            // Generic answers the user, then the company, then the input values.
            Assert.Equal(new object[] { "ANA", "ACME", "x", 5 }, (object[])data);
            Assert.Throws<COMException>(() => client.AsignaEmpresa(new object[] { "" }));
        }

        [Fact]
        public void ActualizarSalidas_RecordsTheExit_AndRefusesAnEmptyProgram()
        {
            using var client = server.Login("EVA");
            client.ActualizarSalidas("NM001");
            object parameters = DBNull.Value;
            // An empty CommandText makes the server read SELECT * FROM SALIDAS.
            var rows = (object[])client.AS_GetRecords("SALIDAS", -1, out _, 0, "", ref parameters, ref owner);
            Assert.Contains(rows, r => ((object[])r)[0].Equals("NM001") && ((object[])r)[1].Equals("EVA"));
            Assert.Contains("programa", Assert.Throws<COMException>(() => client.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GivesEachProgramsPath()
        {
            using var client = server.Login();
            client.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "A", "ANA", out object paths);
            // Each path is the programs folder combined with code + ".exe". The test assumes '/'
            // as the path separator.
            Assert.EndsWith("/NM001.exe", (string)((object[])paths)[0]);
            Assert.EndsWith("/NM002.exe", (string)((object[])paths)[1]);
        }

        [Fact]
        public void GenerarRMT_StoresTheValues_UnderConsecutiveNumbers()
        {
            using var client = server.Login();
            // NUMERO is an INTEGER PRIMARY KEY, so SQLite assigns it the next rowid. A second call
            // therefore gets first + 1.
            int first = client.GenerarRMT(new object[] { "a", 1 });
            Assert.Equal(first + 1, client.GenerarRMT(new object[] { "b", 2 }));
            // The values are joined with '|', so { "a", 1 } is stored as "a|1".
            Assert.Equal("a|1", ((object[])Sql(client, "SELECT DATOS FROM RMT WHERE NUMERO = ?", first)[0])[0]);
        }
    }
}
