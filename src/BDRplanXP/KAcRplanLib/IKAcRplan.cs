/*
 * Declares the COM-visible contract whose members take untyped object arrays, which the
 * implementing class forwards to a remote service channel.
 */
using System;

namespace KAcRplanBD
{
    using System.Runtime.InteropServices;

    [GuidAttribute("A88B3803-7359-4628-A6D9-C7575AADE1E1"), ComVisible(true)]
    public interface IKAcRplan
    {
        /// <summary>
        /// Must run before the other calls, since it creates the channel they use.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStServicio);
        /// <summary>
        /// A return of 1 means failure, with the reason in p_txtError.
        /// </summary>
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
