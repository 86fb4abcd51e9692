/*
 * Declares the COM-visible contract, under a fixed interface GUID, for the adapter's endpoint
 * setup, login and the service operations other than the AS_ data-provider methods.
 */
using System;

using System.Runtime.InteropServices; 

namespace ComServiceBridge
{
    [Guid("3A130669-423F-4F73-83C8-C856B89CE4B2")]
    [ComVisible(true)]
    public interface IAppServerComContract
    {

        /// <summary>
        /// Must be called before any other member, since it creates the channel they use.
        /// </summary>
        void Set_Appserver(string host, string port);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
