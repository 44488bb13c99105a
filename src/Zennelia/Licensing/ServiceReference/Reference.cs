/*
 * WCF contract for a licence back-end service: the data-contract enums its messages carry and the
 * ILicenceBackendService operations. No operation sets IsOneWay, so every call, void ones
 * included, is request-reply and blocks until the server answers, and a SOAP fault or transport
 * failure reaches the caller as an exception. The server dispatches on each exact Action string
 * and reads arguments by element name, which is the parameter name, so renaming a parameter, an
 * Action or an enum member changes the message, while enum numbers are not sent. All the types are
 * internal to this assembly.
 */
namespace Zennelia.Licensing.ServiceReference {
    
    
    /// <summary>
    /// Available is 0, so default(LicenceCheckResult), as in an unset field, reads as Available
    /// rather than as a failure. The numbers jump from 3 to 100 and 1000; since names, not numbers,
    /// are serialized, those gaps matter only to local casts and comparisons, where for example
    /// result &gt; Blocked holds for both ServerNotReachable and WorkplaceCountExceeded.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="LicenceCheckResult", Namespace="http://schemas.datacontract.org/2004/07/Zennelia.Licensing.BackendService")]
    internal enum LicenceCheckResult : int {
        
        /// <summary>
        /// An EnumMemberAttribute with no Value serializes the member's own name, so each name here
        /// must match the server's enum exactly, and a name the client does not know fails
        /// deserialization.
        /// </summary>
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Available = 0,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        NotAvailable = 1,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        NoBaseLicenceLeft = 2,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Blocked = 3,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ServerNotReachable = 100,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        WorkplaceCountExceeded = 1000,
    }

    /// <summary>
    /// Distinct from LicenceType below: Dongle is 0 here and 3 there, so casting Dongle (0) to
    /// LicenceType gives None instead of Dongle.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="LicenceRegistrationType", Namespace="http://schemas.datacontract.org/2004/07/Zennelia.Licensing.BackendService")]
    internal enum LicenceRegistrationType : int {
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Dongle = 0,
        
        /// <summary>
        /// SingleLicene is serialized with exactly this spelling, so renaming the member breaks the
        /// match with the server.
        /// </summary>
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SingleLicene = 1,
    }
    
    /// <summary>
    /// None is 0, so default(LicenceType) is None. This is a different type from
    /// Zennelia.Security.LicenseType, whose members and numbers differ, so values must not be cast
    /// between them.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="LicenceType", Namespace="http://schemas.datacontract.org/2004/07/Zennelia.Licensing.BackendService")]
    internal enum LicenceType : int {
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Registration = 1,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SingleLicence = 2,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Dongle = 3,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        WebMultiLicence = 4,
    }
    
    /// <summary>
    /// ConfigurationName is the contract name that a client endpoint entry in the application
    /// configuration must give for WCF to bind this interface to that endpoint.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference.ILicenceBackendService")]
    internal interface ILicenceBackendService {
        
        /// <summary>
        /// An unreachable server throws a communication exception rather than returning false, so
        /// callers need both a try block and a check of the result.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/CheckConnectivity", ReplyAction="http://tempuri.org/ILicenceBackendService/CheckConnectivityResponse")]
        bool CheckConnectivity(int customerNumber);
        
        /// <summary>
        /// Takes the back-end LicenceType, not Zennelia.Security.LicenseType, with the type placed
        /// before the customer number.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/SetLicenceType", ReplyAction="http://tempuri.org/ILicenceBackendService/SetLicenceTypeResponse")]
        void SetLicenceType(LicenceType licenceType, int customerNumber);
        
        /// <summary>
        /// Same argument and reply types as CheckLicenceAvailableWithFcc; only the Action differs,
        /// so the server treats the two as separate operations, and swapping one call for the other
        /// compiles but sends a different request.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/CheckLicenceAvailable", ReplyAction="http://tempuri.org/ILicenceBackendService/CheckLicenceAvailableResponse")]
        Result CheckLicenceAvailable(CustomerLicenceData data);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/CheckLicenceAvailableWithFcc", ReplyAction="http://tempuri.org/ILicenceBackendService/CheckLicenceAvailableWithFccResponse")]
        Result CheckLicenceAvailableWithFcc(CustomerLicenceData data);
        
        /// <summary>
        /// Batched check: a whole list of CustomerLicenceData goes in one message, and the
        /// Dictionary&lt;int, Result&gt; reply travels as a sequence of key/value entries that is
        /// rebuilt into a dictionary on arrival.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/CheckLicencesAvailable", ReplyAction="http://tempuri.org/ILicenceBackendService/CheckLicencesAvailableResponse")]
        global::System.Collections.Generic.Dictionary<int, Result> CheckLicencesAvailable(global::System.Collections.Generic.List<CustomerLicenceData> data);
        
        /// <summary>
        /// Returns void but still waits for the reply, so a call that completes means the server
        /// handled the request without a fault.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/ReleaseWebLicence", ReplyAction="http://tempuri.org/ILicenceBackendService/ReleaseWebLicenceResponse")]
        void ReleaseWebLicence(CustomerLicenceData data);
        
        /// <summary>
        /// This Action spells withFcc with a lower-case w, unlike the Action of
        /// CheckLicenceAvailableWithFcc; actions are compared as exact strings, so this spelling
        /// must stay as the server expects.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/ReleaseWebLicencewithFcc", ReplyAction="http://tempuri.org/ILicenceBackendService/ReleaseWebLicencewithFccResponse")]
        void ReleaseWebLicencewithFcc(CustomerLicenceData data);
        
        /// <summary>
        /// One CustomerLicenceData and the prgKeys list travel together in a single request.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/ReleaseMultiple", ReplyAction="http://tempuri.org/ILicenceBackendService/ReleaseMultipleResponse")]
        void ReleaseMultiple(CustomerLicenceData data, global::System.Collections.Generic.List<int> prgKeys);
        
        /// <summary>
        /// Takes the customer number plus a programKeys list, where GetAllPrograms below takes the
        /// customer number alone; both reply with ProgramsData lists.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/GetPrograms", ReplyAction="http://tempuri.org/ILicenceBackendService/GetProgramsResponse")]
        global::System.Collections.Generic.List<ProgramsData> GetPrograms(int customerNumber, global::System.Collections.Generic.List<int> programKeys);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/GetAllPrograms", ReplyAction="http://tempuri.org/ILicenceBackendService/GetAllProgramsResponse")]
        global::System.Collections.Generic.List<ProgramsData> GetAllPrograms(int customerNumber);
        
        /// <summary>
        /// Replies with the same LicenceCheckData type as GetFailedWebLicenceChecks and
        /// GetRegisteredWebRegistrations, but takes only the customer number.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/GetActiveLicences", ReplyAction="http://tempuri.org/ILicenceBackendService/GetActiveLicencesResponse")]
        global::System.Collections.Generic.List<LicenceCheckData> GetActiveLicences(int customerNumber);
        
        /// <summary>
        /// The from and to DateTime values are serialized with their Kind, so a Local, a Utc and an
        /// Unspecified value of the same clock time reach the server as different texts.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/GetFailedWebLicenceChecks", ReplyAction="http://tempuri.org/ILicenceBackendService/GetFailedWebLicenceChecksResponse")]
        global::System.Collections.Generic.List<LicenceCheckData> GetFailedWebLicenceChecks(int customerNumber, System.DateTime from, System.DateTime to);
        
        /// <summary>
        /// This and AllowedToRegisterAll take the same customer number and programKeys list and
        /// return one bool for the whole list.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/UserHasSameLicenceCountOnAllPrograms", ReplyAction="http://tempuri.org/ILicenceBackendService/UserHasSameLicenceCountOnAllProgramsResponse")]
        bool UserHasSameLicenceCountOnAllPrograms(int customerNumber, global::System.Collections.Generic.List<int> programKeys);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/AllowedToRegisterAll", ReplyAction="http://tempuri.org/ILicenceBackendService/AllowedToRegisterAllResponse")]
        bool AllowedToRegisterAll(int customerNumber, global::System.Collections.Generic.List<int> programKeys);
        
        /// <summary>
        /// Addressed by the idLicenceData id alone, with no customer number, as is
        /// RenameLicenceDataEntry.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/MayDelete", ReplyAction="http://tempuri.org/ILicenceBackendService/MayDeleteResponse")]
        bool MayDelete(int idLicenceData);
        
        /// <summary>
        /// Takes the two-member LicenceRegistrationType, not LicenceType, as its filter argument.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/GetRegisteredLicencesByType", ReplyAction="http://tempuri.org/ILicenceBackendService/GetRegisteredLicencesByTypeResponse")]
        global::System.Collections.Generic.List<LicenceData> GetRegisteredLicencesByType(int customerNumber, LicenceRegistrationType licenceRegistrationType);
        
        /// <summary>
        /// Unfiltered counterpart of GetRegisteredLicencesByType: the same LicenceData list reply,
        /// given the customer number only.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/GetRegisteredLicences", ReplyAction="http://tempuri.org/ILicenceBackendService/GetRegisteredLicencesResponse")]
        global::System.Collections.Generic.List<LicenceData> GetRegisteredLicences(int customerNumber);
        
        /// <summary>
        /// Replies with a list of pairs rather than a dictionary, so the same UserRelationData may
        /// appear in more than one entry.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/GetUserRelationData", ReplyAction="http://tempuri.org/ILicenceBackendService/GetUserRelationDataResponse")]
        global::System.Collections.Generic.List<global::System.Collections.Generic.KeyValuePair<UserRelationData, LicenceData>> GetUserRelationData(int customerNumber);
        
        /// <summary>
        /// Same arguments as RegisterLicenceDataEntry in the same order, plus a trailing
        /// programKeys list.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/RegisterLicenceAll", ReplyAction="http://tempuri.org/ILicenceBackendService/RegisterLicenceAllResponse")]
        void RegisterLicenceAll(string hashIdentifier, string name, int customerNumber, LicenceRegistrationType licenceRegistrationType, global::System.Collections.Generic.List<int> programKeys);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/RegisterLicenceDataEntry", ReplyAction="http://tempuri.org/ILicenceBackendService/RegisterLicenceDataEntryResponse")]
        void RegisterLicenceDataEntry(string hashIdentifier, string name, int customerNumber, LicenceRegistrationType licenceRegistrationType);
        
        /// <summary>
        /// Sends any number of new UserRelationData for one customer in a single request.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/RegisterLicenceRange", ReplyAction="http://tempuri.org/ILicenceBackendService/RegisterLicenceRangeResponse")]
        void RegisterLicenceRange(int customerNumber, global::System.Collections.Generic.List<UserRelationData> newRelations);
        
        /// <summary>
        /// Takes the LicenceRegistrationType along with the hashIdentifier and customer number.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/RemoveRegistration", ReplyAction="http://tempuri.org/ILicenceBackendService/RemoveRegistrationResponse")]
        void RemoveRegistration(string hashIdentifier, int customerNumber, LicenceRegistrationType licenceRegistrationType);
        
        /// <summary>
        /// Read side of SetNameToHashIdentifier; both take hashIdentifier before the customer
        /// number.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/GetNameFromHashIdentifier", ReplyAction="http://tempuri.org/ILicenceBackendService/GetNameFromHashIdentifierResponse")]
        string GetNameFromHashIdentifier(string hashIdentifier, int customerNumber);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/SetNameToHashIdentifier", ReplyAction="http://tempuri.org/ILicenceBackendService/SetNameToHashIdentifierResponse")]
        void SetNameToHashIdentifier(string hashIdentifier, string name, int customerNumber);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/GetLicenceBackupData", ReplyAction="http://tempuri.org/ILicenceBackendService/GetLicenceBackupDataResponse")]
        global::System.Collections.Generic.List<LicenceBackupData> GetLicenceBackupData(int customerNumber);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/HasWeblicences", ReplyAction="http://tempuri.org/ILicenceBackendService/HasWeblicencesResponse")]
        bool HasWeblicences(int customerNumber);
        
        /// <summary>
        /// The arguments are sent as elements named from and to; both are int, so swapped arguments
        /// still compile and send the reversed pair.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/MoveSingleLicence", ReplyAction="http://tempuri.org/ILicenceBackendService/MoveSingleLicenceResponse")]
        bool MoveSingleLicence(int from, int to);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/ResetWebLicences", ReplyAction="http://tempuri.org/ILicenceBackendService/ResetWebLicencesResponse")]
        void ResetWebLicences(int customerNumber);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/RenameLicenceDataEntry", ReplyAction="http://tempuri.org/ILicenceBackendService/RenameLicenceDataEntryResponse")]
        void RenameLicenceDataEntry(int id, string name);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/GetRegisteredWebRegistrations", ReplyAction="http://tempuri.org/ILicenceBackendService/GetRegisteredWebRegistrationsResponse")]
        global::System.Collections.Generic.List<LicenceCheckData> GetRegisteredWebRegistrations(int customerNumber);
        
        /// <summary>
        /// IsInBlacklist, BlockUser and AllowUser take the customer number first and hashIdentifier
        /// second, the reverse of GetNameFromHashIdentifier.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/IsInBlacklist", ReplyAction="http://tempuri.org/ILicenceBackendService/IsInBlacklistResponse")]
        bool IsInBlacklist(int customerNumber, string hashIdentifier);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/BlockUser", ReplyAction="http://tempuri.org/ILicenceBackendService/BlockUserResponse")]
        void BlockUser(int customerNumber, string hashIdentifier);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/AllowUser", ReplyAction="http://tempuri.org/ILicenceBackendService/AllowUserResponse")]
        void AllowUser(int customerNumber, string hashIdentifier);
        
        /// <summary>
        /// The parameter name mailAdress is the message element name, so it keeps this spelling to
        /// match the server.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/SetPassword", ReplyAction="http://tempuri.org/ILicenceBackendService/SetPasswordResponse")]
        void SetPassword(int customerNumber, string mailAdress);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/ChangePassword", ReplyAction="http://tempuri.org/ILicenceBackendService/ChangePasswordResponse")]
        void ChangePassword(int customerNumber, string password);
        
        /// <summary>
        /// Replies with a PasswordData object, while ForgotPassword below replies with a plain
        /// string; both take only the customer number.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/GetPasswordData", ReplyAction="http://tempuri.org/ILicenceBackendService/GetPasswordDataResponse")]
        PasswordData GetPasswordData(int customerNumber);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/ForgotPassword", ReplyAction="http://tempuri.org/ILicenceBackendService/ForgotPasswordResponse")]
        string ForgotPassword(int customerNumber);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/DeletePassword", ReplyAction="http://tempuri.org/ILicenceBackendService/DeletePasswordResponse")]
        void DeletePassword(int customerNumber);
        
        /// <summary>
        /// SetAutoRegister and GetAutoRegister form a setter and getter pair on the customer number
        /// with a bool value.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/SetAutoRegister", ReplyAction="http://tempuri.org/ILicenceBackendService/SetAutoRegisterResponse")]
        void SetAutoRegister(int customerNumber, bool autoregister);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/GetAutoRegister", ReplyAction="http://tempuri.org/ILicenceBackendService/GetAutoRegisterResponse")]
        bool GetAutoRegister(int customerNumber);
        
        /// <summary>
        /// Removes a single hashIdentifier; RemoveAllWebRegistration takes a list of them and still
        /// answers with one bool.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/RemoveWebRegistration", ReplyAction="http://tempuri.org/ILicenceBackendService/RemoveWebRegistrationResponse")]
        bool RemoveWebRegistration(int customerNumber, string hashIdentifier);
        
        /// <summary>
        /// The machine-name and machine-and-user-name settings each have their own Get and Set
        /// operations, both keyed by customer number.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/GetUseMachineNameInsteadWindowsUser", ReplyAction="http://tempuri.org/ILicenceBackendService/GetUseMachineNameInsteadWindowsUserResponse")]
        bool GetUseMachineNameInsteadWindowsUser(int customerNumber);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/SetUseMachineNameInsteadWindowsUser", ReplyAction="http://tempuri.org/ILicenceBackendService/SetUseMachineNameInsteadWindowsUserResponse")]
        void SetUseMachineNameInsteadWindowsUser(int customerNumber, bool enable);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/RemoveAllWebRegistration", ReplyAction="http://tempuri.org/ILicenceBackendService/RemoveAllWebRegistrationResponse")]
        bool RemoveAllWebRegistration(int customerNumber, global::System.Collections.Generic.List<string> hashIdentifiers);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/SetUseMachineAndUserNameInsteadWindowsUser", ReplyAction="http://tempuri.org/ILicenceBackendService/SetUseMachineAndUserNameInsteadWindowsUserResponse")]
        void SetUseMachineAndUserNameInsteadWindowsUser(int customerNumber, bool enable);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/GetUseMachineAndUserNameInsteadWindowsUser", ReplyAction="http://tempuri.org/ILicenceBackendService/GetUseMachineAndUserNameInsteadWindowsUserResponse")]
        bool GetUseMachineAndUserNameInsteadWindowsUser(int customerNumber);
        
        /// <summary>
        /// Returns one string, where GetActiveLicences replies with a typed LicenceCheckData list.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenceBackendService/GetAllActiveLicencesForCLI", ReplyAction="http://tempuri.org/ILicenceBackendService/GetAllActiveLicencesForCLIResponse")]
        string GetAllActiveLicencesForCLI(int customerNumber);
    }
}
