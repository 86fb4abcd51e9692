using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace ComServiceBridge.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://appserver.example", ConfigurationName = "ServiceReference.IKBpMovfvWCF", SessionMode = SessionMode.Required)]
    public interface IAppServerService
    {
        [OperationContract(Action = "http://appserver.example/IKBpMovfvWCF/AS_ApplyUpdates", ReplyAction = "http://appserver.example/IKBpMovfvWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://appserver.example/IKBpMovfvWCF/AS_GetRecords", ReplyAction = "http://appserver.example/IKBpMovfvWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://appserver.example/IKBpMovfvWCF/AS_DataRequest", ReplyAction = "http://appserver.example/IKBpMovfvWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://appserver.example/IKBpMovfvWCF/AS_GetProviderNames", ReplyAction = "http://appserver.example/IKBpMovfvWCF/AS_GetProviderNamesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://appserver.example/IKBpMovfvWCF/AS_GetParams", ReplyAction = "http://appserver.example/IKBpMovfvWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://appserver.example/IKBpMovfvWCF/AS_RowRequest", ReplyAction = "http://appserver.example/IKBpMovfvWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://appserver.example/IKBpMovfvWCF/AS_Execute", ReplyAction = "http://appserver.example/IKBpMovfvWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://appserver.example/IKBpMovfvWCF/ProgramLogin", ReplyAction = "http://appserver.example/IKBpMovfvWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://appserver.example/IKBpMovfvWCF/Generic", ReplyAction = "http://appserver.example/IKBpMovfvWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://appserver.example/IKBpMovfvWCF/BuscarFechaServidor", ReplyAction = "http://appserver.example/IKBpMovfvWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://appserver.example/IKBpMovfvWCF/ActualizarSalidas", ReplyAction = "http://appserver.example/IKBpMovfvWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://appserver.example/IKBpMovfvWCF/BuscarPathProgramaArreglo", ReplyAction = "http://appserver.example/IKBpMovfvWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://appserver.example/IKBpMovfvWCF/GenerarRMT", ReplyAction = "http://appserver.example/IKBpMovfvWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://appserver.example/IKBpMovfvWCF/AsignaEmpresa", ReplyAction = "http://appserver.example/IKBpMovfvWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://appserver.example/IKBpMovfvWCF/EjecutarSQL", ReplyAction = "http://appserver.example/IKBpMovfvWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
