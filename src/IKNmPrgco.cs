/*
 * Declares the COM-visible interface, with a fixed GUID so COM clients can bind to it, that
 * KNmPrgco implements to pass sign-in, data and SQL requests to a remote service; Set_Appserver
 * must run before the other members.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPrgcoBD
{
    [ComVisible(true),
    Guid("DE4C67D7-808B-4800-9E7F-77D44D80A060")]
    public interface IKNmPrgco
    {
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
