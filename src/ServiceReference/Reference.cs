namespace KNmMcticBD.ServiceReference {

    /// <summary>
    /// Declaración del ServiceContract
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmMcticWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IAppServerService {

        /// <summary>
        /// Llamado del método AS_ApplyUpdates
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmMcticWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmMcticWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        /// <summary>
        /// Llamado del método AS_GetRecords
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmMcticWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmMcticWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        /// <summary>
        /// Llamado del método AS_DataRequest
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmMcticWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmMcticWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        /// <summary>
        /// Llamado del método AS_GetProviderNames
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmMcticWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmMcticWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        /// <summary>
        /// Llamado del método AS_GetParams
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmMcticWCF/AS_GetParams", ReplyAction="http://kactus/IKNmMcticWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        /// <summary>
        /// Llamado del método AS_RowRequest
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmMcticWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmMcticWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        /// <summary>
        /// Llamado del método AS_Execute
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmMcticWCF/AS_Execute", ReplyAction="http://kactus/IKNmMcticWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        /// <summary>
        /// Llamado del método ProgramLogin
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmMcticWCF/ProgramLogin", ReplyAction="http://kactus/IKNmMcticWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        /// <summary>
        /// Llamado del método Generic
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmMcticWCF/Generic", ReplyAction="http://kactus/IKNmMcticWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        /// <summary>
        /// Llamado del método BuscarFechaServidor
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmMcticWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmMcticWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        /// <summary>
        /// Llamado del método ActualizarSalidas
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmMcticWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmMcticWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// Llamado del método BuscarPathProgramaArreglo
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmMcticWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmMcticWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        /// <summary>
        /// Llamado del método GenerarRMT
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmMcticWCF/GenerarRMT", ReplyAction="http://kactus/IKNmMcticWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        /// <summary>
        /// Llamado del método AsignaEmpresa
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmMcticWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmMcticWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        /// <summary>
        /// Llamado del método EjecutarSQL
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmMcticWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmMcticWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
