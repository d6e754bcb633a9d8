/*
 * Declares a COM-visible interface with a fixed GUID. KNmWelvavo implements it by forwarding each
 * call to a WCF service channel. Set_Appserver has to run before any other member, because it
 * creates that channel.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmWelvavoBD
{
    [Guid("3B521EE3-E50F-4E25-9328-351A26C86D9E")]
    [ComVisible(true)]

    public interface IAppServerGateway
    {
        void Set_Appserver(string address, string serviceName);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError );
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
          string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
