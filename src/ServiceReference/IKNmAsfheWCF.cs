using System;
using System.ServiceModel;

namespace KNmAsfheBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(
    Namespace = "http://kactus",
    SessionMode = SessionMode.Required,
    ConfigurationName = "ServiceReference.IKNmAsfheWCF")]
    public interface IKNmAsfheWCF
    {
        #region [SQLWare]
        [OperationContract(Action = "http://kactus/IKNmAsfheWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmAsfheWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_ApplyUpdates(String ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmAsfheWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmAsfheWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref Object[] Params, ref Object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmAsfheWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmAsfheWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_DataRequest(String ProviderName, Object[] Data);

        [OperationContract(Action = "http://kactus/IKNmAsfheWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmAsfheWCF/AS_GetProviderNamesResponse")]
        Object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmAsfheWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmAsfheWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_GetParams(String ProviderName, ref Object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmAsfheWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmAsfheWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_RowRequest(String ProviderName, Object Row, int RequestType, ref Object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmAsfheWCF/AS_Execute", ReplyAction = "http://kactus/IKNmAsfheWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData);
        #endregion

        #region [Metodos]
        #region Metodos SQLWare Genericos
        //metodos genericos, los parámetros de entrada son el missmo que llegaría. Los datos que devuelven son Object y se castean despues
        //en el frontend
	    [OperationContract(Action = "http://kactus/IKNmAsfheWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmAsfheWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        #endregion

        #region Métodos con DataAccess
        //Generic Method
        [OperationContract(Action = "http://kactus/IKNmAsfheWCF/Generic", ReplyAction = "http://kactus/IKNmAsfheWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        //Fecha del Servidor
        [OperationContract(Action = "http://kactus/IKNmAsfheWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmAsfheWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        //Actualizar Salidas
        [OperationContract(Action = "http://kactus/IKNmAsfheWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmAsfheWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

       //Buscar Path del programa Arreglo
        [OperationContract(Action = "http://kactus/IKNmAsfheWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmAsfheWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma,string pStParams,string pStTipUsua,string pStCodUsua, out object[] pDataOUT);

        //Generar RMT
        [OperationContract(Action = "http://kactus/IKNmAsfheWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmAsfheWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        //Asignar Empresa
        [OperationContract(Action = "http://kactus/IKNmAsfheWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmAsfheWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        //Ejecutar SQL
        [OperationContract(Action = "http://kactus/IKNmAsfheWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmAsfheWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        #endregion
        #endregion
    }
}
