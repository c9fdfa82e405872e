// Stand-in: replaces the Dorravel Workspace host's provider models (database, authentication,
// internationalization) that the Import/Export app calls. Written from the app's calls only.
using System.Security.Claims;

namespace Dorravel.Workspace.Abstractions.Providers.Database
{
    public enum AttributeDataType { UniqueIdentifier, String, Integer, Float, Decimal, DateTime, Boolean, Money, Image, IntegerArray, BooleanArray, StringArray }

    public enum AttributeCondition { EQUALS }

    public class AttributeInfo
    {
        public string Name { get; set; } = "";
        public AttributeDataType Datatype { get; set; }
        public bool IsRequired { get; set; }
        public bool IsUnique { get; set; }
        public bool IsForeignKey { get; set; }
        public string? ForeignCollection { get; set; }
        public string? ForeignName { get; set; }
    }

    public class DatabaseQuerySearchItem
    {
        public string Name { get; set; } = "";
        public object? Value { get; set; }
        public AttributeCondition Condition { get; set; }
        public bool CaseSensitive { get; set; }
    }

    public class SelectSettings
    {
    }

    public class GetCollectionAttributesModel
    {
        public string Collection { get; set; } = "";
    }

    public class GetRecordsModel
    {
        public string Collection { get; set; } = "";
        public List<DatabaseQuerySearchItem>? Parameters { get; set; }
        public SelectSettings? SelectSettings { get; set; }
    }

    public class InsertRecordModel
    {
        public string Collection { get; set; } = "";
        public Dictionary<string, object> Data { get; set; } = [];
        public Guid UserId { get; set; }
    }

    public class InsertMutipleRecordsModel
    {
        public string Collection { get; set; } = "";
        public List<Dictionary<string, object>> Data { get; set; } = [];
        public Guid UserId { get; set; }
    }

    public class UpdateRecordByIdModel
    {
        public string Collection { get; set; } = "";
        public Guid Id { get; set; }
        public Dictionary<string, object> Data { get; set; } = [];
    }

    public static class Attributes
    {
        public static class DefaultAttributes
        {
            public static List<Dictionary<string, string>> Descriptions =
                [new() { ["Name"] = "CreatedBy" }, new() { ["Name"] = "CreatedAt" }, new() { ["Name"] = "UpdatedBy" }, new() { ["Name"] = "UpdatedAt" }];
        }

        /// <summary>Adds the default attributes a record lacks: created ones in create mode, updated ones always.</summary>
        public static void AppendDefaultAttributes(Dictionary<string, object> record, Guid userId, bool isCreateMode)
        {
            if (isCreateMode)
            {
                record.TryAdd("CreatedBy", userId);
                record.TryAdd("CreatedAt", DateTime.UtcNow);
            }
            record.TryAdd("UpdatedBy", userId);
            record.TryAdd("UpdatedAt", DateTime.UtcNow);
        }
    }
}

namespace Dorravel.Workspace.Abstractions.Providers.Authentication
{
    public class GetUserIdModel
    {
        public ClaimsPrincipal? User { get; set; }
    }
}

namespace Dorravel.Workspace.Abstractions.Providers.Internationalization
{
    public class GetUserLocaleModel
    {
        public string? Locale { get; set; }
    }
}
