/*
 * Declares the COM interface, under a fixed GUID, that COM clients bind to. It covers server
 * setup, login and a set of operations whose array data travels as plain object values and whose
 * results come back through out parameters or int codes.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmAsfheBD
{
    [Guid("DDA09860-CE6E-4933-B91F-3B2C0A377CB7")]
    [ComVisible(true)]
    public interface IKNmAsfhe
    {
         void Set_Appserver(string pStServidor, string pStPuerto);
         int ProgramLogin(object p_data_in,out object p_data_out ,out string p_txtError);
         int Generic(object pDataIN, out object pDataOUT);
         DateTime BuscarFechaServidor();
         void ActualizarSalidas(string pStCodProg);
         void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
         int GenerarRMT(object pDataIN);
         void AsignaEmpresa(object pDataIN);
         int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
