// Stand-in: replaces the Dorravel Workspace host's Dorravel.Workspace.Abstractions.Core members
// that the Import/Export app calls (app base, results and their codes, component context, action
// identifiers). Written from the app's calls only.
using System.Text.Json;

namespace Dorravel.Workspace.Abstractions.Core;

public class APIResult
{
    public bool Success { get; set; }
    public string? SuccessCode { get; set; }
    public string? ErrorCode { get; set; }
    public string? Message { get; set; }
    public string? AdditionalErrorInformation { get; set; }
    public object? Data { get; set; }
}

/// <summary>One entry of a code table; the text passed to GetAPIResult is the additional information.</summary>
public class ResultCode(bool success, string code, string message)
{
    public APIResult GetAPIResult(string? additionalErrorInformation = null) => new()
    {
        Success = success,
        SuccessCode = success ? code : null,
        ErrorCode = success ? null : code,
        Message = message,
        AdditionalErrorInformation = additionalErrorInformation
    };
}

public class ErrorCodes
{
    public static ErrorCodes Get() => new();
    public GenericErrorCodes Generic() => new();
}

public class GenericErrorCodes
{
    public ResultCode GENERIC = new(false, "GENERIC", "Something went wrong");
}

public class SuccessCodes
{
    public static SuccessCodes Get() => new();
    public DorravelWorkspaceSuccessCodes DorravelWorkspace() => new();
    public CoreSuccessCodes Core() => new();
}

public class DorravelWorkspaceSuccessCodes
{
    public ResultCode COMPONENT_LOADED = new(true, "COMPONENT_LOADED", "Component loaded");
    public ResultCode COMPONENT_INSTALLED = new(true, "COMPONENT_INSTALLED", "Component installed");
    public ResultCode COMPONENT_UNINSTALLED = new(true, "COMPONENT_UNINSTALLED", "Component uninstalled");
}

public class CoreSuccessCodes
{
    public ResultCode CONFIGURATION_SET_SUCCESSFULLY = new(true, "CONFIGURATION_SET_SUCCESSFULLY", "Configuration set successfully");
}

public class DorravelWorkspaceException(ResultCode code, string? additionalErrorInformation = null) : Exception(additionalErrorInformation)
{
    public APIResult GetAPIResult() => code.GetAPIResult(Message);
}

public enum HWSInstallationPhase { Install }

public enum HWSUnInstallationPhase { UnInstall }

public abstract class DorravelWorkspaceAppBase
{
    public APIResult? Status { get; set; }
    public abstract string GetCode();
    public abstract void Load();
    public abstract APIResult SaveConfiguration(Dictionary<string, object> configs);
    public abstract Task<APIResult> Install(HWSInstallationPhase phase, IComponentContext componentContext, Dictionary<string, object>? user);
    public abstract Task<APIResult> UnInstall(HWSUnInstallationPhase phase, IComponentContext componentContext);
}

public interface IComponentContext
{
    IComponentActions Actions { get; }
    IComponentEnvironment Environment { get; }
    IDataScope DataScope { get; }
}

public interface IComponentActions
{
    Task<APIResult> RunAction(DorravelWorkspaceComponentActionRequest request);
}

public interface IComponentEnvironment
{
    bool IsRoot(Guid userId);
}

public interface IDataScope
{
    Task<T> RunAsSystem<T>(string label, Func<Task<T>> work);
}

public class DorravelWorkspaceComponentActionRequest
{
    public string Action { get; set; } = "";
    public object? Data { get; set; }
}

public class Actions
{
    public static Actions Get() => new();
    public ProviderActions Provider() => new();
}

public class ProviderActions
{
    public DatabaseActions Database() => new();
    public AuthenticationActions Authentication() => new();
    public InternationalizationActions Internationalization() => new();
}

public class DatabaseActions
{
    public string GetCollectionAttributes = "HWS_PROVIDER_DATABASE_GET_COLLECTION_ATTRIBUTES";
    public string GetRecords = "HWS_PROVIDER_DATABASE_GET_RECORDS";
    public string InsertRecord = "HWS_PROVIDER_DATABASE_INSERT_RECORD";
    public string InsertMultipleRecords = "HWS_PROVIDER_DATABASE_INSERT_MULTIPLE_RECORDS";
    public string UpdateRecordById = "HWS_PROVIDER_DATABASE_UPDATE_RECORD_BY_ID";
}

public class AuthenticationActions
{
    public string GetUserId = "HWS_PROVIDER_AUTHENTICATION_GET_USER_ID";
}

public class InternationalizationActions
{
    public string GetUserLocale = "HWS_PROVIDER_INTERNATIONALIZATION_GET_USER_LOCALE";
}

/// <summary>Apps extend it with their own action identifiers.</summary>
public class AppActions
{
}

public static class ActionHelper
{
    /// <summary>The payload as T: kept when it is one already, else read from its JSON.</summary>
    public static T? DeserializeSingleValue<T>(object? obj) => obj switch
    {
        null => default,
        T value => value,
        string json => JsonSerializer.Deserialize<T>(json),
        JsonElement element => element.Deserialize<T>(),
        _ => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(obj))
    };
}
