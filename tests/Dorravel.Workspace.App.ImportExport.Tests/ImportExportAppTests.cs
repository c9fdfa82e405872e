/*
 * Drives the import/export app through WorkspaceHost and checks both the APIResult and the records
 * left in the shared ComponentContext. Each test starts the app and routes one action, passing an
 * anonymous data object and, optionally, an uploaded file. Exported workbooks and templates come
 * back as Base64 in the result data and are reopened with NPOI. Uploads are built in memory as
 * .xls or .xlsx sheets from pipe-separated text. Policy conditions are written into the request
 * before each start, so a call sees only the scope it passes. xUnit builds a new instance per
 * test, so context, accessor and records never leak between tests.
 */
using System.Text.Json;
using Dorravel.ExampleHost;
using Dorravel.Workspace.Abstractions.Core;
using Dorravel.Workspace.Abstractions.Providers.Database;
using Dorravel.Workspace.App.ImportExport;
using Microsoft.AspNetCore.Http;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Dorravel.Workspace.App.ImportExport.Tests;

public class ImportExportAppTests
{
    /// <summary>
    /// Split at '|', these are the cells of the header row that export and template must write for
    /// Orders, and the same text heads the uploaded files, so import must accept exactly what
    /// export produces; the cells of CustomerId, for instance, hold the customer's name rather than
    /// its key.
    /// </summary>
    private const string OrderHeaders = "Id [UniqueIdentifier] (Identity, Unique)|Number [Integer] (Required)|CustomerId [String] (Foreign Attribute: Customers->Name)|Amount [Money]|OrderedAt [DateTime]|Paid [Boolean]|Region [String]";

    /// <summary>
    /// Records added or changed through one Run stay in this context for the later Runs of the same
    /// test, which the export-then-import test relies on.
    /// </summary>
    private readonly ComponentContext _context = WorkspaceHost.CreateContext();
    /// <summary>
    /// The request is made for WorkspaceHost.UserId, the same id the root-caller test adds to
    /// RootUsers.
    /// </summary>
    private readonly HttpContextAccessor _accessor = new() { HttpContext = WorkspaceHost.CreateRequest(WorkspaceHost.UserId) };
    private readonly ImportExportAppActions _actions = new AppActions().ImportExport();

    public ImportExportAppTests()
    {
        // Number cells are read and written in the current culture.
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
    }

    /// <summary>
    /// A new app is started on every call, so only the context and the accessor carry over between
    /// Runs; the conditions are set first because the app reads them when it starts or routes, and
    /// passing none stores null and so clears an earlier call's scope.
    /// </summary>
    private async Task<APIResult> Run(string action, object data, IFormFile? file = null, Dictionary<string, object?>? policyConditions = null)
    {
        _accessor.HttpContext!.Items["PolicyConditions"] = policyConditions;
        var (app, _) = await WorkspaceHost.StartApp(_context, _accessor);
        return await WorkspaceHost.Route(app, action, data, file);
    }

    /// <summary>
    /// Expects result.Data to serialise to an object with Base64 and FileName properties; the bytes
    /// are always opened as XSSF, so only .xlsx output can be read here, and only the first sheet
    /// is returned.
    /// </summary>
    private static (string FileName, ISheet Sheet) Workbook(APIResult result)
    {
        var data = JsonSerializer.SerializeToElement(result.Data);
        var workbook = new XSSFWorkbook(new MemoryStream(Convert.FromBase64String(data.GetProperty("Base64").GetString()!)));
        return (data.GetProperty("FileName").GetString()!, workbook.GetSheetAt(0));
    }

    /// <summary>
    /// Row.Cells lists only cells that exist, so a blank cell shifts the later values left instead
    /// of giving an empty string, and a missing row throws on GetRow(row).
    /// </summary>
    private static List<string> Cells(ISheet sheet, int row) => sheet.GetRow(row).Cells.Select(c => c.ToString()!).ToList();

    /// <summary>A file of one sheet: rows split at '\n', cells at '|'; empty cells are left out.</summary>
    private static IFormFile File(string name, string rows)
    {
        // Only a name ending in .xls gives the binary HSSF format; anything else, orders.csv
        // included, gets an XLSX body, so the format test fails on the extension alone.
        IWorkbook workbook = name.EndsWith(".xls") ? new HSSFWorkbook() : new XSSFWorkbook();
        var sheet = workbook.CreateSheet("Sheet1");
        var lines = rows.Split('\n');
        for (int r = 0; r < lines.Length; r++)
        {
            var row = sheet.CreateRow(r);
            var cells = lines[r].Split('|');
            for (int c = 0; c < cells.Length; c++)
                if (cells[c] != "") row.CreateCell(c).SetCellValue(cells[c]);
        }
        var stream = new MemoryStream();
        // The true argument keeps the stream open after Write, so ToArray and Length can still be
        // read; the copy hands FormFile a stream positioned at 0.
        workbook.Write(stream, true);
        return new FormFile(new MemoryStream(stream.ToArray()), 0, stream.Length, "file", name);
    }

    /// <summary>
    /// Single throws when no order or more than one has this id, so a duplicated insert also fails
    /// the test.
    /// </summary>
    private Dictionary<string, object?> Order(Guid id) => _context.Records["Orders"].Single(r => (Guid)r["Id"]! == id);

    [Fact]
    public async Task Lifecycle_and_action_identifiers()
    {
        var (app, lifecycle) = await WorkspaceHost.StartApp(_context, _accessor);

        Assert.Equal("HWS_APP_IMPORT_EXPORT", app.GetCode());
        // The app must report loaded before installed, in exactly that order.
        Assert.Equal(["COMPONENT_LOADED", "COMPONENT_INSTALLED"], lifecycle.Select(r => r.SuccessCode));
        Assert.Equal("CONFIGURATION_SET_SUCCESSFULLY", app.SaveConfiguration([]).SuccessCode);
        Assert.Equal("COMPONENT_UNINSTALLED", (await app.UnInstall(HWSUnInstallationPhase.UnInstall, _context)).SuccessCode);
        Assert.Equal(["HWS_APP_IMPORT_EXPORT_IMPORT_EXCEL", "HWS_APP_IMPORT_EXPORT_EXPORT_EXCEL", "HWS_APP_IMPORT_EXPORT_GET_TEMPLATE"],
            [_actions.ImportExcel, _actions.ExportExcel, _actions.GetTemplate]);
    }

    [Fact]
    public async Task Export_writes_the_records_in_scope_with_lookups_replaced()
    {
        // With Region "north" in the policy conditions, only one of the two starting orders is in
        // scope, so the sheet should hold a single data row.
        var result = await Run(_actions.ExportExcel, new { Collection = "Orders", RecordsInculded = true }, policyConditions: new() { ["Region"] = "north" });

        var (fileName, sheet) = Workbook(result);
        Assert.Matches(@"^Orders_\d{14}\.xlsx$", fileName);
        // Row 0 is a title holding the collection name, row 1 the headers and data starts at row
        // 2, so LastRowNum 2 means exactly one record was written.
        Assert.Equal("Orders", sheet.GetRow(0).GetCell(0).StringCellValue);
        Assert.Equal(OrderHeaders.Split('|'), Cells(sheet, 1));
        Assert.Equal(2, sheet.LastRowNum);
        // CustomerId must show the customer's name ACME instead of its Guid, and Amount is written
        // as 10.5.
        Assert.Equal([WorkspaceHost.FirstOrder.ToString(), "1", "ACME", "10.5"], Cells(sheet, 2).Take(4));
        // The table covers header row 2 and data row 3 in sheet terms (rows 1 and 2 zero-based)
        // across the seven columns A to G.
        Assert.Equal("A2:G3", ((XSSFSheet)sheet).GetTables()[0].GetCTTable().@ref);
    }

    [Fact]
    public async Task Export_without_an_exclusion_entry_replaces_lookups_names_the_table_and_imports_back()
    {
        // Shipments has only a label (no I18n) and a CustomerId key to Customers.Id, yet the
        // export should still put the customer's name in place of the key.
        _context.AddCollection("Shipments", new() { ["Label"] = "Open shipments", ["I18n"] = null },
            new AttributeInfo { Name = "Id", Datatype = AttributeDataType.UniqueIdentifier },
            new AttributeInfo { Name = "CustomerId", Datatype = AttributeDataType.UniqueIdentifier, IsForeignKey = true, ForeignCollection = "Customers", ForeignName = "Id" },
            new AttributeInfo { Name = "Checks", Datatype = AttributeDataType.BooleanArray });
        _context.Records["Shipments"].Add(new() { ["Id"] = Guid.NewGuid(), ["CustomerId"] = WorkspaceHost.Acme, ["Checks"] = new[] { true, false } });

        var export = await Run(_actions.ExportExcel, new { Collection = "Shipments", RecordsInculded = true });
        var sheet = Workbook(export).Sheet;
        // Skip(1) drops the Id; the Guid key becomes ACME and the boolean array is written as the
        // text [true,false].
        Assert.Equal(["ACME", "[true,false]"], Cells(sheet, 2).Skip(1));
        // The table name comes from the label, with the space in "Open shipments" turned into an
        // underscore.
        Assert.Equal("Open_shipments", ((XSSFSheet)sheet).GetTables()[0].Name);

        var bytes = Convert.FromBase64String(JsonSerializer.SerializeToElement(export.Data).GetProperty("Base64").GetString()!);
        // The exported bytes go straight back in; the row carries the existing Id, so the import
        // must update that record rather than add one, which Single() below checks.
        var import = await Run(_actions.ImportExcel, new { Collection = "Shipments" }, new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", "shipments.xlsx"));
        Assert.Equal("RECORDS_IMPORTED_SUCCESSFULLY", import.SuccessCode);
        // The text [true,false] must be parsed back into a bool array equal to the original.
        Assert.Equal(new[] { true, false }, _context.Records["Shipments"].Single()["Checks"]);
    }

    [Fact]
    public async Task Template_has_the_headers_and_no_records()
    {
        // RecordsInculded is passed as true, yet the template must still hold no records:
        // LastRowNum 1 leaves only the title and header rows.
        var result = await Run(_actions.GetTemplate, new { Collection = "Orders", RecordsInculded = true });

        var (fileName, sheet) = Workbook(result);
        Assert.Matches(@"^Template_Orders_\d{14}\.xlsx$", fileName);
        Assert.Equal(OrderHeaders.Split('|'), Cells(sheet, 1));
        Assert.Equal(1, sheet.LastRowNum);
    }

    [Theory]
    [InlineData("orders.xlsx")]
    [InlineData("orders.xls")]
    public async Task Import_updates_by_id_and_inserts_the_rest(string name)
    {
        // The first data row carries FirstOrder's Id and so updates it, even though the customer
        // name is written in lower case; the second starts with '|' (no Id) and so must be
        // inserted with a new Guid.
        var file = File(name, "Orders\n" + OrderHeaders + "\n" +
            $"{WorkspaceHost.FirstOrder}|1|globex|12.5|2024-01-31|TRUE|North\n" +
            "|3|ACME|7|2024-03-01 08:30:00|false|East");

        var result = await Run(_actions.ImportExcel, new { Collection = "Orders" }, file);

        Assert.Equal("RECORDS_IMPORTED_SUCCESSFULLY", result.SuccessCode);
        // Two starting orders plus the one inserted row give 3; the updated row must not be
        // counted twice.
        Assert.Equal(3, _context.Records["Orders"].Count);
        Assert.Equal(WorkspaceHost.Globex, Order(WorkspaceHost.FirstOrder)["CustomerId"]);
        Assert.Equal(12.5m, Order(WorkspaceHost.FirstOrder)["Amount"]);
        var inserted = _context.Records["Orders"].Single(r => Equals(r["Number"], 3));
        Assert.IsType<Guid>(inserted["Id"]);
        Assert.Equal(WorkspaceHost.Acme, inserted["CustomerId"]);
        // The text "2024-03-01 08:30:00" must come back as a DateTime of kind Utc at the same
        // clock time.
        Assert.Equal(new DateTime(2024, 3, 1, 8, 30, 0, DateTimeKind.Utc), inserted["OrderedAt"]);
        Assert.Equal(false, inserted["Paid"]);
    }

    [Theory]
    [InlineData("", "orders.xlsx", "Number\n1", "COLLECTION_NOT_VALID", null)]
    [InlineData("Orders", "orders.xlsx", null, "FILE_NOT_VALID", null)]
    [InlineData("Orders", "orders.xlsx", "", "NO_FILE_PROVIDED", null)]
    [InlineData("Orders", "orders.csv", "Number\n1", "FILE_FORMAT_NOT_SUPPORTED", "Invalid file format. Please upload an Excel file (.xls or .xlsx).")]
    [InlineData("Orders", "orders.xlsx", "Orders\nNumber [Integer]|Colour\n1|red", "INVALID_HEADER", "Colour")]
    [InlineData("Orders", "orders.xlsx", "Orders\nId|Region\n|North", "REQUIRED_ATTRIBUTE_MISSING", "Number")]
    public async Task Import_error_codes(string collection, string name, string? rows, string code, string? info)
    {
        // null sends no file at all (FILE_NOT_VALID), "" sends a zero-length file
        // (NO_FILE_PROVIDED), and any other text builds a real sheet.
        var file = rows switch
        {
            null => null,
            "" => new FormFile(new MemoryStream(), 0, 0, "file", name),
            _ => File(name, rows)
        };

        var result = await Run(_actions.ImportExcel, new { Collection = collection }, file);

        Assert.False(result.Success);
        Assert.Equal((code, info), (result.ErrorCode, result.AdditionalErrorInformation));
        // Every rejected import must leave the two starting orders unchanged.
        Assert.Equal(2, _context.Records["Orders"].Count);
    }

    [Fact]
    public async Task Import_of_an_unreadable_workbook_returns_the_read_error_with_its_message()
    {
        // These bytes are neither an XLSX archive nor an XLS file, so reading must fail with
        // FILE_READ_ERROR and some message rather than throw.
        var bytes = "not a workbook"u8.ToArray();
        var file = new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", "orders.xlsx");

        var result = await Run(_actions.ImportExcel, new { Collection = "Orders" }, file);

        Assert.Equal("FILE_READ_ERROR", result.ErrorCode);
        Assert.False(string.IsNullOrWhiteSpace(result.AdditionalErrorInformation));
    }

    [Theory]
    // Headers on row 1, data from row 2.
    [InlineData("Code|CodeName\n1|one", "RECORDS_IMPORTED_SUCCESSFULLY", 1)]
    // Headers on row 3 under a title and a blank row; the longer name wins over its prefix.
    [InlineData("Things\n\nCode [Integer] (Required)|CodeName [String]\n2|two", "RECORDS_IMPORTED_SUCCESSFULLY", 2)]
    // Whitespace runs collapse and case is ignored.
    [InlineData("  code \t [Integer]|CODENAME\n3|three", "RECORDS_IMPORTED_SUCCESSFULLY", 3)]
    // Headers on row 4 are past the three rows scanned.
    [InlineData("Things\n\n\nCode|CodeName\n4|four", "NO_COLUMN_HEADER_FOUND", null)]
    // Two columns naming one attribute reject the row.
    [InlineData("Code|code [Integer]\n5|five", "NO_COLUMN_HEADER_FOUND", null)]
    public async Task Import_finds_the_header_row_in_the_first_three_rows(string rows, string code, int? importedCode)
    {
        // Things is registered here with Code required, so a sheet without a usable Code header
        // cannot import.
        _context.AddCollection("Things", new() { ["Label"] = "Things", ["I18n"] = null },
            new AttributeInfo { Name = "Id", Datatype = AttributeDataType.UniqueIdentifier },
            new AttributeInfo { Name = "Code", Datatype = AttributeDataType.Integer, IsRequired = true },
            new AttributeInfo { Name = "CodeName", Datatype = AttributeDataType.String });

        var result = await Run(_actions.ImportExcel, new { Collection = "Things" }, File("things.xlsx", rows));

        Assert.Equal(code, result.Success ? result.SuccessCode : result.ErrorCode);
        // SingleOrDefault gives null when nothing was imported and throws if more than one record
        // appeared; the cast to int? requires Code to be stored as an int.
        Assert.Equal(importedCode, _context.Records["Things"].Select(r => (int?)r["Code"]).SingleOrDefault());
    }

    /// <summary>
    /// Examples of the expected conversions: "01/02/2024" reads month first, giving 2 January,
    /// while "25/02/2024" can only read day first. Image bytes wrap, so 300 becomes 300 - 256 = 44,
    /// and 1,2,44 serialise as AQIs. StringArray text stays a plain string, Decimal keeps "12.50"
    /// with its scale, and DateTimes carry Z because they are Utc.
    /// </summary>
    [Theory]
    [InlineData(AttributeDataType.UniqueIdentifier, "aaaaaaaa-0000-0000-0000-000000000001", "\"aaaaaaaa-0000-0000-0000-000000000001\"")]
    [InlineData(AttributeDataType.Integer, "42", "42")]
    [InlineData(AttributeDataType.Float, "1.5", "1.5")]
    [InlineData(AttributeDataType.Decimal, "12.50", "12.50")]
    [InlineData(AttributeDataType.Money, "3", "3")]
    [InlineData(AttributeDataType.DateTime, "2024-01-31", "\"2024-01-31T00:00:00Z\"")]
    [InlineData(AttributeDataType.DateTime, "01/02/2024 10:00:00", "\"2024-01-02T10:00:00Z\"")]
    [InlineData(AttributeDataType.DateTime, "25/02/2024 10:00:00", "\"2024-02-25T10:00:00Z\"")]
    [InlineData(AttributeDataType.Boolean, "TRUE", "true")]
    [InlineData(AttributeDataType.Image, "[1,2,300]", "\"AQIs\"")]
    [InlineData(AttributeDataType.IntegerArray, "[1,2]", "[1,2]")]
    [InlineData(AttributeDataType.BooleanArray, "[true,false]", "[true,false]")]
    [InlineData(AttributeDataType.StringArray, "[a,b]", "\"[a,b]\"")]
    public void ParseData_converts_the_cell_text_by_datatype(AttributeDataType datatype, string text, string json)
    {
        var record = new Dictionary<string, object> { ["Value"] = text };

        new ImportExportApp(_context, _accessor).ParseData(record, "Value", new AttributeInfo { Name = "Value", Datatype = datatype });

        Assert.Equal(json, JsonSerializer.Serialize(record["Value"]));
    }

    [Theory]
    [InlineData(AttributeDataType.Integer, "1.5")]
    [InlineData(AttributeDataType.Boolean, "1")]
    [InlineData(AttributeDataType.UniqueIdentifier, "ACME")]
    public void ParseData_names_the_column_it_cannot_parse(AttributeDataType datatype, string text)
    {
        var record = new Dictionary<string, object> { ["Value"] = text };

        // Rejected values: "1.5" is no integer, "1" no boolean and "ACME" no Guid; any exception
        // type is accepted as long as its message names the column.
        var error = Assert.ThrowsAny<Exception>(() => new ImportExportApp(_context, _accessor).ParseData(record, "Value", new AttributeInfo { Name = "Value", Datatype = datatype }));

        Assert.StartsWith("Error parsing Value: ", error.Message);
    }

    [Theory]
    [InlineData(true, "HWS_APP_IMPORT_EXPORT_EXPORT_EXCEL", "import export: export Orders")]
    [InlineData(true, "HWS_APP_IMPORT_EXPORT_IMPORT_EXCEL", "import export: import Orders")]
    [InlineData(false, "HWS_APP_IMPORT_EXPORT_EXPORT_EXCEL", null)]
    public async Task Root_callers_run_as_system(bool root, string action, string? label)
    {
        if (root) _context.RootUsers.Add(WorkspaceHost.UserId);

        // Both actions receive the same data and file; the row "|4|ACME" is a new order for the
        // import, and the export ignores the file.
        var result = await Run(action, new { Collection = "Orders", RecordsInculded = true }, File("orders.xlsx", OrderHeaders + "\n|4|ACME"));

        Assert.True(result.Success);
        // A root caller must cause exactly one system run, labelled with the action and
        // collection; any other caller must cause none.
        Assert.Equal(label, _context.SystemRuns.SingleOrDefault());
    }

    [Fact]
    public async Task Import_does_not_update_a_record_outside_the_policy_scope()
    {
        // The row targets FirstOrder, but the caller's scope is Region South, so that order is out
        // of reach and the import must fail.
        var file = File("orders.xlsx", OrderHeaders + $"\n{WorkspaceHost.FirstOrder}|1|ACME|999|2024-01-31|true|North");

        var result = await Run(_actions.ImportExcel, new { Collection = "Orders" }, file, new() { ["Region"] = "South" });

        Assert.False(result.Success);
        // Amount must still be 10.5, not the 999 from the file, so no partial update may be
        // written.
        Assert.Equal(10.5m, Order(WorkspaceHost.FirstOrder)["Amount"]);
    }

    [Theory]
    [InlineData("")]
    [InlineData("Invoices")]
    public async Task Export_of_a_missing_collection_returns_the_generic_error(string collection)
    {
        var result = await Run(_actions.ExportExcel, new { Collection = collection, RecordsInculded = true });

        // An empty or unknown collection gives the catch-all GENERIC code here, where import
        // reports COLLECTION_NOT_VALID.
        Assert.Equal("GENERIC", result.ErrorCode);
    }
}
