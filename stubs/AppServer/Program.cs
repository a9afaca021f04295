// Stand-in for the Kactus app server: hosts the contract IKNmProarWCF of Reference.cs under Mono
// at net.tcp://127.0.0.1:PORT/KNmProarWCF, one instance per session, its data in an in-memory
// SQLite database where a provider is a table. Arguments: PORT [programs folder].
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using KNmProarBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmProarWCF : IAppServerService
    {
        static readonly SqliteConnection Db = new SqliteConnection("Data Source=:memory:");
        static string ProgramsFolder;
        string user, company;

        static void Main(string[] args)
        {
            ProgramsFolder = args.Length > 1 ? args[1] : AppDomain.CurrentDomain.BaseDirectory;
            Db.Open();
            var host = new ServiceHost(typeof(KNmProarWCF));
            var endpoint = host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + args[0] + "/KNmProarWCF");
            endpoint.Behaviors.Add(new FaultRelatesTo());
            foreach (var operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownObjectArray(operation));
            }
            host.Open();
            // Mono's listener can lose a connection that comes while it closes its first session:
            // one session of its own is opened and closed before the clients come.
            var first = (IClientChannel)ChannelFactory<IAppServerService>.CreateChannel(new NetTcpBinding(SecurityMode.None), endpoint.Address);
            first.Open();
            first.Close();
            Thread.Sleep(1000);
            Console.WriteLine("listening on " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }

        // Runs sql with values filling its ? marks in order; the rows read, each an object[].
        static object[] Rows(string sql, object[] values)
        {
            lock (Db)
                using (var command = new SqliteCommand(sql, Db))
                {
                    int marks = sql.Count(c => c == '?');
                    foreach (object value in (values ?? new object[0]).Take(marks))
                        command.Parameters.Add(new SqliteParameter { Value = value });
                    try
                    {
                        var rows = new List<object>();
                        using (var reader = command.ExecuteReader())
                            while (reader.Read())
                            {
                                var row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                            }
                        return rows.ToArray();
                    }
                    catch (SqliteException e)
                    {
                        throw new FaultException(e.Message);
                    }
                }
        }

        static object[] Columns(string provider)
        {
            return Rows("PRAGMA table_info(" + provider + ")", null).Select(row => ((object[])row)[1]).ToArray();
        }

        void LoggedIn()
        {
            if (user == null) throw new FaultException("La sesión no ha ingresado: llame primero a ProgramLogin");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            pDataOUT = null;
            pStError = "";
            if (name == "")
            {
                pStError = "El usuario no puede estar vacío";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user, DateTime.Now };
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedIn();
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn();
            pStError = "";
            try
            {
                pDataOUT = Rows((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                return 0;
            }
            catch (FaultException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LoggedIn();
            object[] rows = Rows(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, Params);
            if (Count >= 0) rows = rows.Take(Count).ToArray();
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedIn();
            var messages = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                if (MaxErrors >= 0 && messages.Count > MaxErrors) break;
                try
                {
                    Rows("INSERT INTO " + ProviderName + " VALUES (" + string.Join(",", row.Select(v => "?")) + ")", row);
                }
                catch (FaultException e)
                {
                    messages.Add(e.Message);
                }
            }
            ErrorCount = messages.Count;
            return messages.Count == 0 ? null : messages.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn();
            Rows(CommandText, Params as object[] ?? new[] { Params });
        }

        public object AS_GetProviderNames()
        {
            LoggedIn();
            return string.Join(",", Rows("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null)
                .Select(row => ((object[])row)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoggedIn();
            return Columns(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoggedIn();
            return Rows("SELECT * FROM " + ProviderName + " WHERE " + Columns(ProviderName)[0] + " = ?", new[] { Row })
                .FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn();
            return Rows("SELECT * FROM " + ProviderName + " WHERE " + Columns(ProviderName)[0]
                + " IN (" + string.Join(",", Data.Select(v => "?")) + ")", Data);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            string name = Convert.ToString(pDataIN[0]);
            if (name == "") throw new FaultException("La empresa no puede estar vacía");
            company = name;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn();
            if (string.IsNullOrEmpty(pStCodProg)) throw new FaultException("El código del programa no puede estar vacío");
            Rows("CREATE TABLE IF NOT EXISTS SALIDAS (PROGRAMA, USUARIO, FECHA); INSERT INTO SALIDAS VALUES (?, ?, ?)",
                new object[] { pStCodProg, user, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pArrPrograma.Select(code => (object)Path.Combine(ProgramsFolder, code + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            var rows = Rows("CREATE TABLE IF NOT EXISTS RMT (NUMERO INTEGER PRIMARY KEY, DATOS);"
                + " INSERT INTO RMT (DATOS) VALUES (?); SELECT last_insert_rowid()", new object[] { string.Join("|", pDataIN) });
            return Convert.ToInt32(((object[])rows[0])[0]);
        }
    }

    // Mono's WCF ignores [ServiceKnownType]: each operation's serializer is given object[] as a known type.
    class KnownObjectArray : DataContractSerializerOperationBehavior
    {
        public KnownObjectArray(OperationDescription operation) : base(operation) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    // Mono sends a fault reply without RelatesTo, which the .NET client cannot match to its request.
    class FaultRelatesTo : IEndpointBehavior, IDispatchMessageInspector
    {
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            return request.Headers.MessageId;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (reply != null && reply.IsFault && reply.Headers.RelatesTo == null)
                reply.Headers.RelatesTo = (UniqueId)correlationState;
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }
}
