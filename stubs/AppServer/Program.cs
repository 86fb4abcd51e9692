// Stand-in for the application server behind the contract IKBpMovfvWCF, which is another program and
// not to be had here. It is not the real server's logic and has no database: it answers each call from
// its inputs and what it holds in memory, so that AppServerComAdapter's calls can run.
// Usage: mono AppServer.exe PORT (stops at the end of its input).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;

using ComServiceBridge.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    class AppServerStandIn : IAppServerService
    {
        // Providers, shared by all sessions: name -> rows, each row's first item its key.
        static readonly Dictionary<string, List<object[]>> Providers = new Dictionary<string, List<object[]>>();
        static readonly Dictionary<string, object> ProviderParams = new Dictionary<string, object>();

        string user, company;

        static string Show(object value)
        {
            var items = value as object[];
            return items == null ? (value ?? "null").ToString() : "[" + string.Join(", ", items.Select(Show)) + "]";
        }

        void Call(string operation, params object[] inputs)
        {
            Console.WriteLine(operation + " " + string.Join(" ", inputs.Select(Show)));
            if (user == null)
                throw new FaultException("La sesion no ha iniciado: llame ProgramLogin primero");
        }

        static List<object[]> Rows(string provider)
        {
            List<object[]> rows;
            if (!Providers.TryGetValue(provider ?? "", out rows))
                throw new FaultException("El proveedor no existe: " + provider);
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            ErrorCount = 0;
            lock (Providers)
            {
                if (!Providers.ContainsKey(ProviderName))
                    Providers[ProviderName] = new List<object[]>();
                var rows = Providers[ProviderName];
                foreach (var item in Delta as object[] ?? new[] { Delta })
                {
                    var row = item as object[];
                    if (row == null || row.Length == 0)
                    {
                        ErrorCount++;
                        continue;
                    }
                    rows.RemoveAll(r => Equals(r[0], row[0]));
                    rows.Add(row);
                }
            }
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            lock (Providers)
            {
                var rows = Rows(ProviderName);
                var records = rows.Take(Count < 0 ? rows.Count : Count).ToArray<object>();
                RecsOut = records.Length;
                return records;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            lock (Providers)
                Rows(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (Providers)
                return Providers.Keys.ToArray<object>();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName);
            lock (Providers)
            {
                Rows(ProviderName);
                object parameters;
                ProviderParams.TryGetValue(ProviderName, out parameters);
                return parameters;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType);
            lock (Providers)
                return Rows(ProviderName).FirstOrDefault(r => Equals(r[0], ((object[])Row)[0]));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params);
            lock (Providers)
            {
                Rows(ProviderName);
                ProviderParams[ProviderName] = Params;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin " + Show(pDataIN));
            var login = (pDataIN ?? new object[0]).Concat(new object[2]).Select(d => d as string).ToArray();
            pDataOUT = new object[0];
            pStError = string.IsNullOrEmpty(login[0]) ? "Falta el usuario" : string.IsNullOrEmpty(login[1]) ? "Falta la clave" : "";
            if (pStError != "")
                return 1;
            user = login[0];
            pDataOUT = new object[] { user };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", pDataIN);
            pDataOUT = new object[] { company }.Concat(pDataIN ?? new object[0]).ToArray();
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = (pArrPrograma ?? new object[0]).Select(code => (object)(pStParams + "/" + code)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", pDataIN);
            return pDataIN == null ? 0 : pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN);
            company = pDataIN == null || pDataIN.Length == 0 ? null : pDataIN[0] as string;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "No hay sentencia SQL";
                return 1;
            }
            return 0;
        }
    }

    // Mono ignores [ServiceKnownType], and its faults never reach the .NET client: each operation gets a
    // formatter whose serializers know object[], and each error a sender fault that answers its request.
    class MonoDispatch : IContractBehavior, IDispatchMessageFormatter, IErrorHandler
    {
        readonly OperationDescription operation;

        public MonoDispatch(OperationDescription operation = null)
        {
            this.operation = operation;
        }

        public void AddBindingParameters(ContractDescription contract, ServiceEndpoint endpoint, BindingParameterCollection parameters) { }
        public void ApplyClientBehavior(ContractDescription contract, ServiceEndpoint endpoint, ClientRuntime runtime) { }
        public void Validate(ContractDescription contract, ServiceEndpoint endpoint) { }

        public void ApplyDispatchBehavior(ContractDescription contract, ServiceEndpoint endpoint, DispatchRuntime runtime)
        {
            foreach (var operation in contract.Operations)
                runtime.Operations[operation.Name].Formatter = new MonoDispatch(operation);
            runtime.ChannelDispatcher.ErrorHandlers.Add(this);
        }

        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, FaultCode.CreateSenderFaultCode(null), error.Message, (string)null);
            if (OperationContext.Current != null)
                fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        static DataContractSerializer Serializer(MessagePartDescription part)
        {
            return new DataContractSerializer(part.Type, part.Name, part.Namespace, new[] { typeof(object[]) });
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            var reader = message.GetReaderAtBodyContents();
            reader.ReadStartElement();
            var parts = operation.Messages[0].Body.Parts;
            for (int i = 0; i < parts.Count; i++)
                parameters[i] = Serializer(parts[i]).ReadObject(reader, false);
        }

        public Message SerializeReply(MessageVersion version, object[] parameters, object result)
        {
            var reply = operation.Messages[1];
            return Message.CreateMessage(version, reply.Action, new Body(writer =>
            {
                writer.WriteStartElement(reply.Body.WrapperName, reply.Body.WrapperNamespace);
                if (reply.Body.ReturnValue != null && reply.Body.ReturnValue.Type != typeof(void))
                    Serializer(reply.Body.ReturnValue).WriteObject(writer, result);
                for (int i = 0; i < reply.Body.Parts.Count; i++)
                    Serializer(reply.Body.Parts[i]).WriteObject(writer, parameters[i]);
                writer.WriteEndElement();
            }));
        }
    }

    class Body : BodyWriter
    {
        readonly Action<XmlDictionaryWriter> write;

        public Body(Action<XmlDictionaryWriter> write) : base(true)
        {
            this.write = write;
        }

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            write(writer);
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            var address = "net.tcp://127.0.0.1:" + args[0] + "/IAppServerService";
            using (var host = new ServiceHost(typeof(AppServerStandIn)))
            {
                var endpoint = host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), address);
                endpoint.Contract.Behaviors.Add(new MonoDispatch());
                host.Open();
                Console.WriteLine("Listening on " + address);
                Console.In.ReadToEnd();
            }
        }
    }
}
