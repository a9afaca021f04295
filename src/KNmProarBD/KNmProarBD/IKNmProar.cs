/*
 * Declares the COM-visible contract of the service client: setting the endpoint, logging in, and
 * forwarding the remaining operations with variant arguments and out parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmProarBD
{
    [ComVisible(true)]
    [Guid("057DB78F-93DD-4066-9405-A9C2093C3B7B")]
    public interface IKNmProar
    {
        void Set_Appserver(string serverAddress, string serviceName);
      
        /// <summary>
        /// The implementation returns 1 on a communication or timeout failure, with the reason in
        /// p_txtError.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }//end interface
}
