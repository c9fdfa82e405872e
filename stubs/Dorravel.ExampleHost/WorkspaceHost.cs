// Example host: does the Dorravel Workspace host's part and no more. It sets up two collections in
// the stand-in component context, creates ImportExportApp, calls its lifecycle, and routes the
// ImportExportAppActions identifiers to the app.
//   dotnet run --project stubs/Dorravel.ExampleHost -- <output folder> [file to import]
using System.Security.Claims;
using System.Text.Json;
using Dorravel.Workspace.Abstractions.Core;
using Dorravel.Workspace.Abstractions.Providers.Database;
using Dorravel.Workspace.App.ImportExport;
using Microsoft.AspNetCore.Http;

namespace Dorravel.ExampleHost;

public static class WorkspaceHost
{
    public static readonly Guid UserId = Guid.Parse("11111111-1111-1111-1111-111111111111");
    public static readonly Guid Acme = Guid.Parse("aaaaaaaa-0000-0000-0000-000000000001");
    public static readonly Guid Globex = Guid.Parse("aaaaaaaa-0000-0000-0000-000000000002");
    public static readonly Guid FirstOrder = Guid.Parse("bbbbbbbb-0000-0000-0000-000000000001");

    /// <summary>Customers (looked up by Name) and Orders, which refer to a customer by Id.</summary>
    public static ComponentContext CreateContext()
    {
        var context = new ComponentContext();
        context.AddCollection("Customers", new() { ["Label"] = "Customers", ["I18n"] = null, ["LookupAttribute"] = "Name" },
            new AttributeInfo { Name = "Id", Datatype = AttributeDataType.UniqueIdentifier },
            new AttributeInfo { Name = "Name", Datatype = AttributeDataType.String, IsRequired = true, IsUnique = true });
        context.AddCollection("Orders", new() { ["Label"] = "Orders", ["I18n"] = null, ["ExcludeAttributesInGet"] = new List<string>() },
            new AttributeInfo { Name = "Id", Datatype = AttributeDataType.UniqueIdentifier },
            new AttributeInfo { Name = "Number", Datatype = AttributeDataType.Integer, IsRequired = true },
            new AttributeInfo { Name = "CustomerId", Datatype = AttributeDataType.UniqueIdentifier, IsForeignKey = true, ForeignCollection = "Customers", ForeignName = "Id" },
            new AttributeInfo { Name = "Amount", Datatype = AttributeDataType.Money },
            new AttributeInfo { Name = "OrderedAt", Datatype = AttributeDataType.DateTime },
            new AttributeInfo { Name = "Paid", Datatype = AttributeDataType.Boolean },
            new AttributeInfo { Name = "Region", Datatype = AttributeDataType.String });
        context.Records["Customers"].Add(new() { ["Id"] = Acme, ["Name"] = "ACME" });
        context.Records["Customers"].Add(new() { ["Id"] = Globex, ["Name"] = "Globex" });
        context.Records["Orders"].Add(new() { ["Id"] = FirstOrder, ["Number"] = 1, ["CustomerId"] = Acme, ["Amount"] = 10.5m, ["OrderedAt"] = new DateTime(2024, 1, 31, 0, 0, 0, DateTimeKind.Utc), ["Paid"] = true, ["Region"] = "North" });
        context.Records["Orders"].Add(new() { ["Id"] = Guid.Parse("bbbbbbbb-0000-0000-0000-000000000002"), ["Number"] = 2, ["CustomerId"] = Globex, ["Amount"] = 99m, ["OrderedAt"] = new DateTime(2024, 2, 1, 0, 0, 0, DateTimeKind.Utc), ["Paid"] = false, ["Region"] = "South" });
        return context;
    }

    /// <summary>The request the host hands the app: the signed-in user and the policy conditions that apply to them.</summary>
    public static HttpContext CreateRequest(Guid userId, Dictionary<string, object?>? policyConditions = null)
    {
        var request = new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("Sub", userId.ToString())], "example")) };
        request.Items["PolicyConditions"] = policyConditions;
        return request;
    }

    /// <summary>Creates the app with its component context, loads and installs it.</summary>
    public static async Task<(ImportExportApp App, List<APIResult> Lifecycle)> StartApp(ComponentContext context, IHttpContextAccessor accessor)
    {
        var app = new ImportExportApp(context, accessor);
        app.Load();
        var installed = await app.Install(HWSInstallationPhase.Install, context, new Dictionary<string, object> { ["Id"] = UserId });
        return (app, [app.Status!, installed]);
    }

    /// <summary>Hands an action identifier and its payload to the app's method for it.</summary>
    public static Task<APIResult> Route(ImportExportApp app, string action, object data, IFormFile? file = null)
    {
        var actions = new AppActions().ImportExport();
        if (action == actions.ExportExcel) return app.ExportExcel(data);
        if (action == actions.GetTemplate) return app.GetTemplate(data);
        if (action == actions.ImportExcel) return app.ImportExcel(data, file, file is null ? null : [file]);
        throw new ArgumentException("Unknown action " + action);
    }

    /// <summary>Writes the workbook of an export or template result into the folder; returns its path.</summary>
    public static string SaveWorkbook(APIResult result, string folder)
    {
        var data = JsonSerializer.SerializeToElement(result.Data);
        var path = Path.Combine(folder, data.GetProperty("FileName").GetString()!);
        File.WriteAllBytes(path, Convert.FromBase64String(data.GetProperty("Base64").GetString()!));
        return path;
    }

    public static IFormFile OpenFormFile(string path)
    {
        var bytes = File.ReadAllBytes(path);
        return new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", Path.GetFileName(path));
    }

    public static async Task Main(string[] args)
    {
        var folder = args.Length > 0 ? args[0] : ".";
        Directory.CreateDirectory(folder);
        var context = CreateContext();
        var accessor = new HttpContextAccessor { HttpContext = CreateRequest(UserId) };
        var (app, lifecycle) = await StartApp(context, accessor);
        Console.WriteLine(app.GetCode() + ": " + string.Join(", ", lifecycle.Select(Codes)));
        var actions = new AppActions().ImportExport();

        var export = await Route(app, actions.ExportExcel, new { Collection = "Orders", RecordsInculded = true });
        Console.WriteLine($"{actions.ExportExcel}: {Codes(export)}" + (export.Success ? " -> " + SaveWorkbook(export, folder) : ""));
        var template = await Route(app, actions.GetTemplate, new { Collection = "Orders" });
        Console.WriteLine($"{actions.GetTemplate}: {Codes(template)}" + (template.Success ? " -> " + SaveWorkbook(template, folder) : ""));

        if (args.Length > 1)
        {
            var import = await Route(app, actions.ImportExcel, new { Collection = "Orders" }, OpenFormFile(args[1]));
            Console.WriteLine($"{actions.ImportExcel} {args[1]}: {Codes(import)}");
            foreach (var record in context.Records["Orders"])
                Console.WriteLine("  " + string.Join(", ", record.Select(item => $"{item.Key}={item.Value}")));
        }
    }

    private static string Codes(APIResult result) =>
        (result.Success ? result.SuccessCode : result.ErrorCode) + (string.IsNullOrWhiteSpace(result.AdditionalErrorInformation) ? "" : " (" + result.AdditionalErrorInformation + ")");
}
