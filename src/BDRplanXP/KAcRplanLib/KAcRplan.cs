using System;
using KactusDiscovery;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KAcRplanBD.ServiceReference;
using System.ServiceModel.Description;

namespace KAcRplanBD
{
    /// <summary>
    /// Clase para el manejo del programa
    /// GUID 7F3F7E18-2340-475E-BB35-7C287A978273
    /// </summary>
    [ClassInterfaceAttribute(ClassInterfaceType.AutoDual),
    ComVisible(true),
    Guid("7F3F7E18-2340-475E-BB35-7C287A978273"),
    ProgId("KAcRplanBD.KAcRplan")]
    public class KAcRplan : IKAcRplan, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Text appended to the exception type name when a call fails from a timeout or lost
        /// channel without a retry; it tells the user to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private IKAcRplanWCF com;

        public KAcRplan()
        {
        }

        private void InicializaServer()
        {
            // Each Set_Appserver call creates a new channel, and because the contract requires
            // sessions, that channel is a new server session; the login has to be replayed before
            // it can serve calls.
            Set_Appserver(g_servidor, g_servicio);
            // Replays the input of the last ProgramLogin; if ProgramLogin was never called,
            // g_data_in is null. A return of 1 means failure, and the error text becomes the
            // COMException message.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Must run before any other member, because com stays null until then and every call fails
        /// with a NullReferenceException reported as a COMException. Server and service are kept so
        /// InicializaServer can rebuild the channel.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            g_servidor = pStServidor;
            g_servicio = pStServicio;
            com = new ServiceWrapper<IKAcRplanWCF>(pStServidor, pStServicio).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IAppServer Members

        /// <summary>
        /// Procedimiento para actualizar en base de datos
        /// </summary>
        /// <param name="ProviderName">Nombre del Provider que ejecutara el procedimiento</param>
        /// <param name="Delta">Arreglo de datos que se actualizara en la base de datos</param>
        /// <param name="MaxErrors">maximo de errores de registros a guardar, si excede el valor no se guardada ningún dato</param>
        /// <param name="ErrorCount">Cantidad de Registros que tuvieron error al momento de guardar el cambio en base de datos</param>
        /// <param name="OwnerData">No implementado considerado para uso futuro al transporte de datos array</param>
        /// <returns>retorna la respuesta del servicio, o DBNull si la respuesta es nula</returns>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // The FaultException clause must stay ahead of CommunicationException, which it
            // derives from; otherwise a fault raised by the service would be taken for a lost
            // channel and cause a reconnect and resend. TimeoutException is not a
            // CommunicationException, hence its own clause.
            try
            {
                object v = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply becomes DBNull.Value, so COM callers receive a Null variant instead
                // of Empty.
                if (v == null)
                    return DBNull.Value;
                else
                    return v;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel, replays the stored login, then resends once. An exception
                // from this second call is thrown inside a catch block, so the sibling clauses
                // below never wrap it in a COMException.
                InicializaServer();
                object v = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (v == null)
                    return DBNull.Value;
                else
                    return v;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object v= com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (v == null)
                    return DBNull.Value;
                else
                    return v;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Procedimiento para consultar tablas sql
        /// </summary>
        /// <param name="ProviderName">Nombre del Provider que ejecutara el procedimiento</param>
        /// <param name="Count">Cantidad de registros a retornar, obviado en la implementación</param>
        /// <param name="RecsOut">registros retornados</param>
        /// <param name="Options">Permitir registrar los registros, obviada en la implementación </param>
        /// <param name="CommandText">Base de datos a donde realizara el consulta,obviada en la implementación</param>
        /// <param name="Params">parametros separados por un ';'</param>
        /// <param name="OwnerData">No implementado considerado para uso futuro al transporte de datos array</param>
        /// <returns>retorna los datos a consultar en un tipo objeto</returns>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // DBNull becomes an empty string that the next step wraps, so the service always
            // receives an array. DBNull gives {""}, a single value such as "a;b" gives {"a;b"},
            // null gives {null}, and an object[] passes unchanged.
            if (Params is DBNull)
                Params = "";
            object[] valage;
            if (Params is object[] && !(Params is DBNull))
                valage = (object[])Params;
            else
            {
                valage = new object[1];
                valage[0] = Params;
            }
            try
            {
                object ret_av = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref valage, ref OwnerData);
                // The caller's Params is reset to an empty string after every successful call;
                // whatever the service wrote back into valage is not returned.
                Params = "";
                return ret_av;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException )
            {
                InicializaServer();
                object ret_av = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref valage, ref OwnerData);
                Params = "";
                return ret_av;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object ret_av = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref valage, ref OwnerData);
                Params = "";
                return ret_av;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Ejecutar procedimientos de seguridad
        /// </summary>
        /// <param name="ProviderName">Nombre del Provider que ejecutara el procedimiento</param>
        /// <param name="Data">Arreglo de parametros onbligados al procedimiento solicitado</param>
        /// <returns>retorna los datos en tipo objeto los procedimientos de seguridad</returns>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] valage;
            // Only DBNull is replaced, by {""}; null passes as a null array. Any other non-array
            // value fails this cast, which runs outside the try, so the InvalidCastException
            // reaches the caller unwrapped.
            if (!(Data is DBNull))
                valage = (object[])Data;
            else
            {
                valage = new object[1];
                valage[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, valage);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, valage);
            }
            catch (TimeoutException ex)
            {
                // A timeout is not retried here; the caller gets the exception type name followed
                // directly by the session-expired text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Nombre que son cargado en el main.js del servicio
        /// </summary>
        /// <returns></returns>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Obtener los parametros de los propiedades de los datos de los modulos 
        /// </summary>
        /// <param name="ProviderName">Nombre que son cargado en el main.js del servicio</param>
        /// <param name="OwnerData">parametros separados por un ';'</param>
        /// <returns>retorna un arreglo de datos en tipo objeto</returns>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Ejecutar los siguientes puntos: requestRecord, requestMetadata. requestMetadata assign, requestMetadata clear, requestField, requestField clear
        /// </summary>
        /// <param name="ProviderName">Nombre que son cargado en el main.js del servicio</param>
        /// <param name="Row">datos de los datos a filtrar</param>
        /// <param name="RequestType">numero que identificara a la accion que quiere realizar entre ellos: 
        /// requestRecord, requestMetadata. requestMetadata assign, requestMetadata clear, requestField, requestField clear</param>
        /// <param name="OwnerData">parametros separados por un ';' de tipo objeto</param>
        /// <returns>retorna un arreglo de tipos deobjeto</returns>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Ejecutar un comando en línea en la base de datos de kactus
        /// </summary>
        /// <param name="ProviderName">Nombre que son cargado en el main.js del servicio</param>
        /// <param name="CommandText">Comando a ejecutar</param>
        /// <param name="Params">Parametros del comando a ejecutar</param>
        /// <param name="OwnerData">parametros separados por un ';'</param>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // AS_Execute does not reconnect on a lost channel; every failure,
                // CommunicationException included, is reported as a COMException.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion
        private string g_servidor;
        private string g_servicio;
        #region IKacRequireLogin Members

        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Loguearse e inicializar el servicio
        /// </summary>
        /// <param name="p_data_in">parametros en tipo array de objeto int[5];</param>
        /// <param name="p_data_out">respueseta del servicio en un aray de objeto</param>
        /// <param name="p_txtError">Mensaje generado por el servicio</param>
        /// <returns></returns>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call so a later reconnect can replay this login even when this
                // attempt fails.
                g_data_in = p_data_in;
                object[] valage = (object[])p_data_in;
                int p_out;
                object[] valore;
                p_out = com.ProgramLogin(valage, out valore, out p_txtError);
                p_data_out = valore;
                return p_out;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Channel failures are returned as code 1, with the text in p_txtError and 0 in
                // p_data_out, instead of being thrown; this is what lets InicializaServer raise a
                // COMException carrying that text.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        #endregion

        #region IKRplan Members

        /// <summary>
        /// Metodo que invoca cualquier método, solo agrega esta clase de funciones
        /// </summary>
        /// <param name="pDataIN">Parametros que enviara el método</param>
        /// <param name="pDataOUT">Respuesta recibida del método</param>
        /// <returns></returns>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] valage;
            // Same DBNull replacement as AS_DataRequest, with the cast likewise outside the try.
            // Generic never reconnects: both channel loss and timeout report the session-expired
            // text.
            if (pDataIN is DBNull)
            {
                valage = new object[1];
                valage[0] = "";
            }
            else
                valage = (object[])pDataIN;
            try
            {
                object[] valore;
                int pvalue = com.Generic(valage, out valore);
                pDataOUT = valore;
                return pvalue;
                }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Buscar la fecha del servidor
        /// </summary>
        /// <returns>Retorna la fecha del servidor en tipo Datetime</returns>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Actualizar las salidas del programa en el servidor
        /// </summary>
        /// <param name="pStCodProg">Codigo del Programa/Servicio</param>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Buscar el path del programa por un arreglo
        /// </summary>
        /// <param name="pArrPrograma">Parametros a consultar</param>
        /// <param name="pStParams">Parametros por miembro de array</param>
        /// <param name="pStTipUsua">Tipo de usuario que esta Logueado</param>
        /// <param name="pStCodUsua">Codigo de Usuario que esta logueado</param>
        /// <param name="pDataOUT">Arreglo de respuesta del servicio</param>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {
                // This cast is inside the try, so a non-array argument reaches the caller as a
                // COMException carrying InvalidCastException's type name and message.
                object[] valage = (object[])pArrPrograma;
                object[] valore;

                com.BuscarPathProgramaArreglo(valage, pStParams, pStTipUsua, pStCodUsua, out valore);
                pDataOUT = valore;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Generar RMT
        /// </summary>
        /// <param name="pDataIN">arreglo de parametros</param>
        /// <returns></returns>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] valage = (object[])pDataIN;
                return com.GenerarRMT(valage);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Asignar la empresa que sera usado durante toda la sesion del usuario
        /// </summary>
        /// <param name="pDataIN">parametros</param>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] valage = (object[])pDataIN;
                com.AsignaEmpresa(valage);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] valage = (object[])pDataIN;
                object[] valore;
                int p_out;
                p_out = com.EjecutarSQL(valage, out valore, out pStError);
                pDataOUT = valore;
                return p_out;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // After the login replay, the statement is sent again on the new session. pDataIN
                // is cast again because the locals of the try block are not in scope here.
                InicializaServer();
                object[] valage = (object[])pDataIN;
                object[] valore;
                int p_out;
                p_out = com.EjecutarSQL(valage, out valore, out pStError);
                pDataOUT = valore;
                return p_out;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] valage = (object[])pDataIN;
                object[] valore;
                int p_out;
                p_out = com.EjecutarSQL(valage, out valore, out pStError);
                pDataOUT = valore;
                return p_out;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion
        /// <summary>
        /// Closing a faulted channel throws, so it is aborted instead. Close can also fail with a
        /// communication error or a timeout, and the channel is then aborted as well. The casts
        /// assume com is a WCF client channel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    try
                    {
                        ((IClientChannel)com).Close();
                    }
                    catch (CommunicationException)
                    {
                        ((IClientChannel)com).Abort();
                    }
                    catch (TimeoutException)
                    {
                        ((IClientChannel)com).Abort();
                    }
            }
        }
    }
}
