// Stand-in: replaces the Dorravel Workspace host's component context and its database, user and
// locale providers. It answers the actions the Import/Export app runs from an in-memory store:
// collections keyed by name, each with its attributes and records.
using Dorravel.Workspace.Abstractions.Providers.Authentication;
using Dorravel.Workspace.Abstractions.Providers.Database;
using Dorravel.Workspace.Abstractions.Providers.Internationalization;

namespace Dorravel.Workspace.Abstractions.Core;

public class ComponentContext : IComponentContext, IComponentActions, IComponentEnvironment, IDataScope
{
    public const string CollectionInformation = "HWS_PROVIDER_DATABASE_COLLECTION_INFORMATION";

    private readonly Dictionary<string, Func<object?, APIResult>> _handlers;

    public Dictionary<string, List<AttributeInfo>> CollectionAttributes { get; } = [];
    public Dictionary<string, List<Dictionary<string, object?>>> Records { get; } = new() { [CollectionInformation] = [] };
    public HashSet<Guid> RootUsers { get; } = [];
    /// <summary>Locale code to locale id.</summary>
    public Dictionary<string, Guid> Locales { get; } = [];
    /// <summary>The label of each work run through RunAsSystem, in order.</summary>
    public List<string> SystemRuns { get; } = [];

    public IComponentActions Actions => this;
    public IComponentEnvironment Environment => this;
    public IDataScope DataScope => this;

    public ComponentContext()
    {
        var database = Core.Actions.Get().Provider().Database();
        _handlers = new()
        {
            [database.GetCollectionAttributes] = data => Find(((GetCollectionAttributesModel)data!).Collection, CollectionAttributes, attributes => attributes),
            [database.GetRecords] = data => Find(((GetRecordsModel)data!).Collection, Records, records => records
                .Where(record => (((GetRecordsModel)data).Parameters ?? []).All(item => Matches(record, item)))
                .Select(record => new Dictionary<string, object?>(record)).ToList()),
            [database.InsertRecord] = data => Insert(((InsertRecordModel)data!).Collection, [((InsertRecordModel)data).Data]),
            [database.InsertMultipleRecords] = data => Insert(((InsertMutipleRecordsModel)data!).Collection, ((InsertMutipleRecordsModel)data).Data),
            [database.UpdateRecordById] = data => Update((UpdateRecordByIdModel)data!),
            [Core.Actions.Get().Provider().Authentication().GetUserId] = data =>
                Guid.TryParse(((GetUserIdModel)data!).User?.FindFirst("Sub")?.Value, out var userId) ? Ok(userId) : Fail("User not found"),
            [Core.Actions.Get().Provider().Internationalization().GetUserLocale] = data =>
                Locales.TryGetValue(((GetUserLocaleModel)data!).Locale ?? "", out var localeId)
                    ? Ok(new Dictionary<string, object?> { ["Id"] = localeId, ["Locale"] = ((GetUserLocaleModel)data).Locale })
                    : Fail("Locale not found")
        };
    }

    /// <summary>Adds an empty collection and its information record.</summary>
    public void AddCollection(string name, Dictionary<string, object?> information, params AttributeInfo[] attributes)
    {
        CollectionAttributes[name] = [.. attributes];
        Records[name] = [];
        information["Collection"] = name;
        Records[CollectionInformation].Add(information);
    }

    public Task<APIResult> RunAction(DorravelWorkspaceComponentActionRequest request)
    {
        return Task.FromResult(_handlers.TryGetValue(request.Action, out var handler) ? handler(request.Data) : Fail("Unknown action " + request.Action));
    }

    public bool IsRoot(Guid userId) => RootUsers.Contains(userId);

    public Task<T> RunAsSystem<T>(string label, Func<Task<T>> work)
    {
        SystemRuns.Add(label);
        return work();
    }

    private static bool Matches(Dictionary<string, object?> record, DatabaseQuerySearchItem item)
    {
        return item.Condition == AttributeCondition.EQUALS && record.TryGetValue(item.Name, out var value) &&
               string.Equals(value?.ToString(), item.Value?.ToString(), item.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Inserts copies; a record without Id gets a new one, an Id already stored fails the call.</summary>
    private APIResult Insert(string collection, List<Dictionary<string, object>> data)
    {
        if (!Records.TryGetValue(collection, out var records)) return Fail("Collection not found: " + collection);
        foreach (var record in data)
        {
            var copy = new Dictionary<string, object?>(record!);
            if (copy.GetValueOrDefault("Id") is null) copy["Id"] = Guid.NewGuid();
            if (records.Any(r => r.GetValueOrDefault("Id")?.ToString() == copy["Id"]!.ToString())) return Fail("Record already exists: " + copy["Id"]);
            records.Add(copy);
        }
        return Ok(null);
    }

    private APIResult Update(UpdateRecordByIdModel model)
    {
        var record = Records.GetValueOrDefault(model.Collection)?.FirstOrDefault(r => r.GetValueOrDefault("Id")?.ToString() == model.Id.ToString());
        if (record == null) return Fail("Record not found: " + model.Id);
        foreach (var item in model.Data) record[item.Key] = item.Value;
        return Ok(null);
    }

    private static APIResult Find<T>(string collection, Dictionary<string, T> store, Func<T, object> select)
    {
        return store.TryGetValue(collection, out var value) ? Ok(select(value)) : Fail("Collection not found: " + collection);
    }

    private static APIResult Ok(object? data) => new() { Success = true, Data = data };

    private static APIResult Fail(string message) => new() { Success = false, ErrorCode = "GENERIC", Message = message };
}
