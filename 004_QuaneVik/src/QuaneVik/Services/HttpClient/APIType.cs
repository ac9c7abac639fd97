/*
 * Nineteen API call kinds numbered implicitly from SessionConfig at 0 to CheckUpdate at 18, so
 * reordering or inserting a member changes the stored integer of every member after it.
 */
namespace QuaneVik.Services.HttpClient
{
    public enum APIType
    {
        SessionConfig,
        SendFeedback,
        SendLogs,
        SendSessionNotes,
        AgentLocation,
        TechnicianDetails,
        InviteTechnician,
        UploadScreenshot,
        FeatureRestriction,
        InviteCustomer,
        SetupURS,
        EncryptCredentials,
        SaveCredentialsToCredentialManager,
        GetCredentialsFromCredentialManager,
        SessionProperties,
        AlternateGateway,
        SendCrashLogs,
        Monitoring,
        CheckUpdate,
    }
}
