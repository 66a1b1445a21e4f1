/*
 * Declares the COM-visible operations KGnRltra exposes besides its data-provider members,
 * mirroring the service contract but taking arrays as plain object so they cross COM as variants.
 */
using System;
using System.Runtime.InteropServices;

namespace KGnRltraBD
{
    [ComVisible(true)]
    [Guid("206623AF-6DBD-4831-965B-8A5A8F3EA9A3")]
    public interface IKGnRltra
    {
        #region Metodos

        void Set_Appserver(string address, string service);
        /// <summary>
        /// When reconnecting, the implementation treats a return of 1 as a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);       
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
  
        #endregion                       
    }
}
