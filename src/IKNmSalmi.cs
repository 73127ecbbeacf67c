/*
 * Declares the COM-visible interface, with a fixed GUID, that KNmSalmi implements for login,
 * server date, SQL execution and other service calls. Its members take and return object wherever
 * arrays or variants cross the COM boundary.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;

using Midas;



namespace KNmSalmiBD
{
    [
    ComVisible(true),
    Guid("212C686F-F607-4665-A629-D3F0867F2685")]
    public interface IKNmSalmi
    {
        void Set_Appserver(String address, String service);
        Int32 ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError);
        int  Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
