/*
 * Exports one collection to an .xlsx workbook returned as base64 text, and imports the first sheet
 * of an .xls or .xlsx upload back into that collection. All data access goes through
 * `_componentContext.Actions.RunAction`. The public entry points `ExportExcel` and `ImportExcel`
 * pass through `AsRootSystemAsync`, which runs the work as system only when the caller's "Sub"
 * claim names a root user. Export writes a title row, a header row of "Name [datatype]
 * (constraints)" and data rows wrapped in a styled table. Import locates that header row, maps
 * headers back to attributes, turns lookup text back into foreign values, parses typed values,
 * then updates rows whose Id exists and inserts the rest. `GetTemplate` reuses the export path
 * with records switched off.
 */
using Microsoft.AspNetCore.Http;
using Dorravel.Workspace.Abstractions.Core;
using Dorravel.Workspace.App.ImportExport.Interfaces;
using Dorravel.Workspace.Abstractions.Providers.Database;
using Dorravel.Workspace.App.ImportExport.Models;
using System.Text.Json;
using Dorravel.Workspace.App.ImportExport.Extensions;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using System.ComponentModel;
using NPOI.OpenXmlFormats.Spreadsheet;
using Dorravel.Workspace.Abstractions.Providers.Authentication;
using Dorravel.Workspace.Abstractions.Providers.Internationalization;

namespace Dorravel.Workspace.App.ImportExport;

public class ImportExportApp : DorravelWorkspaceAppBase, IImportExportApp
{
    /// <summary>
    /// Supplies the request's claims for the root check and for `GetUserId`, and
    /// `Items["PolicyConditions"]`, which both export and the import update check turn into
    /// equality filters.
    /// </summary>
    private readonly IHttpContextAccessor _contextAccessor;
    /// <summary>
    /// The single route to the action bus, `Environment.IsRoot` and `DataScope.RunAsSystem`; the
    /// constructor refuses a null value, so every method can dereference it.
    /// </summary>
    private readonly IComponentContext _componentContext;

    /// <summary>
    /// Fixed code that identifies this app to the workspace.
    /// </summary>
    public override string GetCode()
    {
        return "HWS_APP_IMPORT_EXPORT";
    }

    /// <summary>
    /// Loading only records a loaded status; no data or configuration is read here.
    /// </summary>
    public override void Load()
    {
        Status = SuccessCodes.Get().DorravelWorkspace().COMPONENT_LOADED.GetAPIResult();
    }
    /// <summary>
    /// The supplied configuration is ignored; success is reported for any input, including null.
    /// </summary>
    public override APIResult SaveConfiguration(Dictionary<string, object> configs)
    {
        return SuccessCodes.Get().Core().CONFIGURATION_SET_SUCCESSFULLY.GetAPIResult();
    }
    /// <summary>
    /// No installation work is done, so every phase, component context and user gets the installed
    /// result.
    /// </summary>
    public override async Task<APIResult> Install(HWSInstallationPhase phase, IComponentContext componentContext, Dictionary<string, object>? user)
    {
        try
        {

            return SuccessCodes.Get().DorravelWorkspace().COMPONENT_INSTALLED.GetAPIResult();
        }
        catch (Exception e)
        {
            return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(e.Message);
        }
    }
    /// <summary>
    /// As with install, nothing is removed; every phase gets the uninstalled result.
    /// </summary>
    public override async Task<APIResult> UnInstall(HWSUnInstallationPhase phase, IComponentContext componentContext)
    {
        try
        {
            return SuccessCodes.Get().DorravelWorkspace().COMPONENT_UNINSTALLED.GetAPIResult();
        }
        catch (Exception ex)
        {
            return ErrorCodes.Get().Generic().GENERIC.GetAPIResult("App call failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Only the component context is checked; a null one throws `InvalidOperationException` at
    /// construction time rather than on first use.
    /// </summary>
    public ImportExportApp(IComponentContext componentContext, IHttpContextAccessor contextAccessor)
    {
        _componentContext = componentContext ?? throw new InvalidOperationException("ComponentContext must be provided via factory in ImportExportApp");
        _contextAccessor = contextAccessor;
    }

    /// <summary>
    /// Chooses the data scope for `work` without changing what `work` does. Non-root callers run
    /// `work` directly in their own scope. For a root caller it builds a description from `what`
    /// and the payload's "Collection" and runs `work` through `RunAsSystem`. For example, "export"
    /// with Collection "Orders" gives "import export: export Orders"; with no collection the
    /// trailing space is trimmed to "import export: export".
    /// </summary>
    private async Task<APIResult> AsRootSystemAsync(string what, object? obj, Func<Task<APIResult>> work)
    {
        // Any missing link counts as non-root: no HTTP context, no user, no "Sub" claim, a value
        // that is not a Guid, or `Guid.Empty`.
        var isRoot = Guid.TryParse(_contextAccessor.HttpContext?.User?.FindFirst("Sub")?.Value, out var uid) && uid != Guid.Empty && _componentContext.Environment.IsRoot(uid);
        if (!isRoot) return await work();
        var col = "";
        // Reading the collection name only feeds the scope description, so any deserialization
        // failure is swallowed and `col` stays empty; the work itself still runs.
        try
        {
            if (obj is not null)
            {
                var p = ActionHelper.DeserializeSingleValue<Dictionary<string, object?>>(obj);
                col = p?.GetValueOrDefault("Collection")?.ToString() ?? "";
            }
        }
        catch { }
        return await _componentContext.DataScope.RunAsSystem(("import export: " + what + " " + col).TrimEnd(), work);
    }

    /// <summary>
    /// The lambda captures `obj`, so the core method deserializes the same payload that was used to
    /// label the scope.
    /// </summary>
    public Task<APIResult> ExportExcel(object obj) => AsRootSystemAsync("export", obj, () => ExportExcelCore(obj));

    /// <summary>
    /// File arguments are passed through unchanged to the core method; only `obj` is inspected for
    /// the scope label.
    /// </summary>
    public Task<APIResult> ImportExcel(object obj, IFormFile? file = null, List<IFormFile>? formFiles = null) => AsRootSystemAsync("import", obj, () => ImportExcelCore(obj, file, formFiles));

    /// <summary>
    /// Runs its steps in a fixed order: attribute metadata, policy filters, records when requested,
    /// the collection information registry, and lookup tables. It then rewrites foreign values,
    /// writes the sheet and packs it as base64. Each failure becomes a GENERIC result carrying the
    /// exception message.
    /// </summary>
    private async Task<APIResult> ExportExcelCore(object obj)
    {
        try
        {
            var payload = ActionHelper.DeserializeSingleValue<ExportExcelModel>(obj);
            var collection = payload?.Collection ?? "";
            var parameters = payload?.Parameters ?? [];
            var selectSettings = payload?.SelectSettings ?? new();
            var context = _contextAccessor.HttpContext;
            var locale = payload?.Locale;
            // When `RecordsInculded` is false, no records are fetched and the workbook holds only
            // the title and header rows, which is the import template.
            var recordsIncluded = payload?.RecordsInculded ?? false;

            // A blank or missing collection name throws here and ends up as a GENERIC error
            // through the `ArgumentException` catch.
            if (string.IsNullOrWhiteSpace(collection))
                throw new ArgumentException("Collection is not valid!");

            var getCollectionAttributesRequest = new DorravelWorkspaceComponentActionRequest
            {
                Action = Actions.Get().Provider().Database().GetCollectionAttributes,
                Data = new GetCollectionAttributesModel()
                {
                    Collection = collection
                }
            };
            // The attribute list fixes both the set and the order of columns; header cells and
            // data cells both use the attribute index as the column index.
            var getCollectionAttributesResult = await _componentContext.Actions.RunAction(getCollectionAttributesRequest);
            if (!getCollectionAttributesResult.Success || getCollectionAttributesResult.Data == null)
                throw new InvalidOperationException(getCollectionAttributesResult.Message);

            var attributes = getCollectionAttributesResult.Data as List<AttributeInfo>;

            if (context is not null)
            {
                // Each policy condition is appended to the payload's parameter list as a
                // case-insensitive EQUALS filter. For example, `{"OwnerId": X}` adds "OwnerId
                // EQUALS X", so only records matching every condition are exported.
                var policyConditions = context.Items["PolicyConditions"] as Dictionary<string, object?>;
                if (policyConditions is not null && policyConditions?.Count > 0)
                {
                    foreach (var item in policyConditions!)
                    {
                        parameters.Add(new DatabaseQuerySearchItem()
                        {
                            Name = item.Key,
                            Value = item.Value,
                            Condition = AttributeCondition.EQUALS,
                            CaseSensitive = false
                        });
                    }
                }
            }

            List<Dictionary<string, object>> records = [];
            List<Dictionary<string, object>> fetchedRecords = [];

            if (recordsIncluded)
            {
                // Record filtering uses the caller's parameters plus the policy filters, and the
                // caller's select settings; only these records reach the sheet.
                var request = new DorravelWorkspaceComponentActionRequest()
                {
                    Action = Actions.Get().Provider().Database().GetRecords,
                    Data = new GetRecordsModel()
                    {
                        Collection = collection,
                        Parameters = parameters,
                        SelectSettings = selectSettings
                    }
                };
                var result = await _componentContext.Actions.RunAction(request);
                if (!result.Success)
                    throw new InvalidOperationException(result.Message);
                // Data that is not a list of dictionaries is treated as no records, which produces
                // a header-only sheet.
                fetchedRecords = result.Data as List<Dictionary<string, object>> ?? [];
            }

            // The whole collection information registry is read without filters; it supplies the
            // title label and I18n key, `ExcludeAttributesInGet`, and the `LookupAttribute`
            // overrides for foreign collections.
            var getCollectionInformationRequest = new DorravelWorkspaceComponentActionRequest()
            {
                Action = Actions.Get().Provider().Database().GetRecords,
                Data = new GetRecordsModel()
                {
                    Collection = "HWS_PROVIDER_DATABASE_COLLECTION_INFORMATION",
                }
            };
            var collectionInformationResult = await _componentContext.Actions.RunAction(getCollectionInformationRequest);
            if (!collectionInformationResult.Success || collectionInformationResult.Data == null)
                throw new InvalidOperationException("Collection information not found");

            var collectionInformation = collectionInformationResult.Data as List<Dictionary<string, object>>;

            // The lookup settings, the foreign records and the foreign attribute lists are each
            // built once before the record loop. The foreign records hold every record of each
            // foreign collection, loaded without filters.
            var lookupAttributesSettingsDictionary = GetLookupAttributesSettingsDictionary(attributes!, collectionInformation!);
            var lookupCollectionData = await GetLookupCollectionData(attributes!);
            var lookupCollectionAttributes = await GetLookupCollectionAttributes(attributes!);

            // Copies each record field by field, dropping excluded attributes and turning foreign
            // values into their lookup attribute. For example, take CustomerId, a foreign key to
            // Customers with ForeignName Id and LookupAttribute Name. A value G becomes the Name
            // of the Customers record whose Id text equals G. With no match, or when Customers was
            // not loaded, G is kept unchanged.
            foreach (var record in fetchedRecords)
            {
                var recordTemp = new Dictionary<string, object>();
                foreach (var item in record)
                {
                    Dictionary<string, dynamic>? collectionInfoItem = collectionInformation!.FirstOrDefault(x => x["Collection"].ToString() == collection);
                    // Attributes listed in the information record's ExcludeAttributesInGet entry
                    // are left out; lookup replacement applies whether or not that entry exists.
                    if (collectionInfoItem != null && collectionInfoItem.ContainsKey("ExcludeAttributesInGet"))
                    {
                        var excludedAttributes = collectionInfoItem["ExcludeAttributesInGet"];
                        // `excludedAttributes` is dynamic, so `Contains` is bound at run time
                        // against whatever type the registry stored.
                        if (excludedAttributes != null && excludedAttributes.Contains(item.Key)) continue;
                    }

                    if (lookupAttributesSettingsDictionary.ContainsKey(item.Key))
                    {
                        var lookupSettings = lookupAttributesSettingsDictionary[item.Key];
                        var foreignCollection = lookupSettings["ForeignCollection"];
                        var foreignName = lookupSettings["ForeignName"];
                        var lookupAttribute = lookupSettings["LookupAttribute"];

                        if (lookupCollectionData.ContainsKey(foreignCollection) && lookupAttribute != null)
                        {
                            // A candidate must contain the lookup attribute, and its `ForeignName`
                            // value must equal the field value when both are compared as strings.
                            var lookupRecord = lookupCollectionData[foreignCollection]
                                .FirstOrDefault(x => x.ContainsKey(lookupAttribute) &&
                                                   x[foreignName]?.ToString() == item.Value?.ToString());

                            if (lookupRecord != null)
                            {
                                recordTemp[item.Key] = lookupRecord[lookupAttribute];
                            }
                            else
                            {
                                recordTemp[item.Key] = item.Value;
                            }
                        }
                        else
                        {
                            recordTemp[item.Key] = item.Value;
                        }
                    }
                    else
                    {
                        recordTemp[item.Key] = item.Value;
                    }
                }
                records.Add(recordTemp);
            }

            var workbook = new XSSFWorkbook();
            // The label prefers a translated label, then the registry Label, then the collection
            // name; it names both the sheet and the table.
            var collectionLabel = await FetchCollectionLabel(collectionInformation!.FirstOrDefault(x => x["Collection"]?.ToString() == collection)!, locale!, collection);
            var excelSheet = workbook.CreateSheet(collectionLabel) as XSSFSheet;
            // Row 1 (index 0) carries only the title in column A; import skips this row when it
            // searches for headers.
            excelSheet!.CreateRow(0).CreateCell(0).SetCellValue(collectionLabel);
            for (int recordsIndex = 0; recordsIndex < records.Count; recordsIndex++)
            {
                // Data rows start at row 3 (index 2); row 1 holds the collection label and row 2 the headers
                excelSheet.CreateRow(recordsIndex + 2);

                // Cells go in attribute order. A record without a key for an attribute leaves
                // `value` null, which `SetCellValue` writes as an empty string.
                for (int attributeIndex = 0; attributeIndex < attributes!.Count; attributeIndex++)
                {
                    object? value = null;
                    if (records[recordsIndex] == null || !records[recordsIndex].TryGetValue(attributes[attributeIndex]?.Name!, out value))
                    {
                        value = null;
                    }
                    // `SetCellValue` always returns a string, so dynamic dispatch picks the string
                    // overload and every data cell is a text cell.
                    dynamic cellValue = SetCellValue(value, attributes[attributeIndex].Datatype);

                    excelSheet.GetRow(recordsIndex + 2).CreateCell(attributeIndex).SetCellValue(cellValue);
                }
            }

            // The table must exist before `CreateTableColumns` fills its column list and writes
            // header row 2 (index 1), which sits between the title and the data rows.
            var table = excelSheet.CreateTable();
            if (table != null)
            {
                var cTTable = table.GetCTTable() ?? throw new InvalidOperationException("Failed to create table. CT_Table is null.");
                CreateTableColumns(excelSheet, cTTable, attributes!, lookupAttributesSettingsDictionary, lookupCollectionAttributes);

                // Gives the last row index of the table. Five records give 6, so the range spans
                // header index 1 through data index 6. Zero records give 2, so a template still
                // has one empty body row. With three attributes and five records the range is
                // "A2:C7".
                var dataRowCount = records.Count > 0 ? records.Count + 1 : 2;   // +1 for header row
                var tableColumnCount = attributes!.Count;

                var startCell = new NPOI.SS.Util.CellReference(1, 0);           // Header row (row 2)
                var endCell = new NPOI.SS.Util.CellReference(dataRowCount, tableColumnCount - 1); // Last data row
                var tableRange = new NPOI.SS.Util.AreaReference(startCell, endCell);

                // The table range and the autofilter range share one string, so filtering covers
                // exactly the header and the body rows.
                cTTable.@ref = tableRange.FormatAsString();
                // The workbook holds this single table, so the id is fixed at 1.
                cTTable.id = 1;
                // A table name holds only letters, digits, underscores and periods and does not
                // start with a digit, so every other character becomes "_".
                cTTable.name = System.Text.RegularExpressions.Regex.Replace(collectionLabel, @"^(?=\d)|[^\w.]", "_");
                // The display name is the same sanitized text. For example, "Sales Q1" becomes
                // "Sales_Q1", and "9 Items" gets a leading underscore and becomes "_9_Items".
                cTTable.displayName = cTTable.name;
                // The built-in medium style with row stripes gives the table its look; only the
                // header font is set separately below.
                cTTable.tableStyleInfo = new CT_TableStyleInfo
                {
                    name = "TableStyleMedium2",
                    showRowStripes = true
                };

                cTTable.autoFilter = new CT_AutoFilter
                {
                    @ref = tableRange.FormatAsString()
                };

                // Set header row (row 2) styling
                var headerStyle = workbook.CreateCellStyle();
                // The header cells get a white font and wrapped text, so long "Name [type] (info)"
                // headers break across lines.
                var headerFont = workbook.CreateFont();
                headerFont.Color = IndexedColors.White.Index;
                headerStyle.SetFont(headerFont);
                headerStyle.WrapText = true;

                // Apply style to header row (row 2, index 1)
                var headerRow = excelSheet.GetRow(1);
                // Row index 1 is the header row created by `CreateTableColumns`; only cells up to
                // the attribute count are restyled.
                if (headerRow != null)
                {
                    for (int colIndex = 0; colIndex < tableColumnCount; colIndex++)
                    {
                        var cell = headerRow.GetCell(colIndex);
                        if (cell != null)
                        {
                            cell.CellStyle = headerStyle;
                        }
                    }
                }

                // Auto-size columns based on content (including header row 2)
                for (int colIndex = 0; colIndex < tableColumnCount; colIndex++)
                {
                    // The width is the longest `ToString` text among the header and data rows plus
                    // two characters, in 1/256 units. A 22-character header gives (22 + 2) * 256 =
                    // 6144, and the cap of 255 * 256 = 65280 keeps very long text within the
                    // column limit.
                    int maxWidth = 0;
                    // Check header row (row 2, index 1) and all data rows
                    for (int rowIndex = 1; rowIndex <= dataRowCount; rowIndex++)
                    {
                        var checkRow = excelSheet.GetRow(rowIndex);
                        if (checkRow == null) continue;

                        var cell = checkRow.GetCell(colIndex);
                        if (cell != null && !string.IsNullOrEmpty(cell.ToString()))
                        {
                            int cellWidth = cell.ToString().Length;
                            if (cellWidth > maxWidth)
                                maxWidth = cellWidth;
                        }
                    }

                    // Set column width (NPOI uses character width * 256)
                    int columnWidth = Math.Min(255 * 256, (maxWidth + 2) * 256);
                    excelSheet.SetColumnWidth(colIndex, columnWidth);
                }

                // Write workbook to memory stream and convert to base64
                using var memoryStream = new MemoryStream();
                // The stream is left open by `Write`, so its bytes can still be read below.
                workbook.Write(memoryStream, true);
                memoryStream.Position = 0;

                var attachmentBase64 = Convert.ToBase64String(memoryStream.ToArray());
                // Files with records are named "{collection}_{UTC yyyyMMddHHmmss}.xlsx", and
                // templates get a "Template_" prefix.
                var fileName = (payload?.RecordsInculded ?? false) ? $"{collection}_{DateTime.UtcNow:yyyyMMddHHmmss}.xlsx" : $"Template_{collection}_{DateTime.UtcNow:yyyyMMddHHmmss}.xlsx";

                // Data is an anonymous object carrying the file name, the xlsx MIME type and the
                // base64 content for the caller to send as a download.
                return new APIResult
                {
                    Success = true,
                    SuccessCode = "DATA_GENERATED_SUCCESSFULLY",
                    Data = new
                    {
                        FileName = fileName,
                        ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                        Base64 = attachmentBase64
                    },
                    Message = "DATA_GENERATED_SUCCESSFULLY"
                };
            }
        }
        catch (ArgumentException ex)
        {
            // The three catches share one mapping: the message goes into a GENERIC error and any
            // stack detail is not returned.
            return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(ex.Message);
        }
        catch (InvalidOperationException ex)
        {
            return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(ex.Message);
        }
        catch (Exception ex)
        {
            return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(ex.Message);
        }

        // Reached only when CreateTable returned null.
        return ErrorCodes.Get().Generic().GENERIC.GetAPIResult("Failed to create table.");
    }

    /// <summary>
    /// Resolves the sheet title. It starts from the registry Label, or the collection name. When an
    /// I18n key is set, it resolves the requested locale's Id, finds the I18n record whose Label
    /// equals the key, then the translation with that I18n Id and Locale Id, and uses its text if
    /// not blank. Any exception returns the plain collection name, even if a Label was found.
    /// </summary>
    private async Task<string> FetchCollectionLabel(Dictionary<string, dynamic> collectionInformation, string locale, string collection)
    {
        try
        {
            string collectionLabel = collection;
            if (collectionInformation != null)
            {
                // Indexing a dictionary that lacks "Label" or "I18n" throws, so such a record
                // falls into the catch and yields the collection name.
                collectionLabel = collectionInformation["Label"]?.ToString() ?? collection;
                string? i18n = collectionInformation["I18n"]?.ToString();
                if (!String.IsNullOrWhiteSpace(i18n))
                {
                    var getUserLocaleRequest = new DorravelWorkspaceComponentActionRequest
                    {
                        Action = Actions.Get().Provider().Internationalization().GetUserLocale,
                        Data = new GetUserLocaleModel
                        {
                            Locale = locale
                        }
                    };
                    var getUserLocale = await _componentContext.Actions.RunAction(getUserLocaleRequest);
                    if (getUserLocale != null && getUserLocale.Success && getUserLocale.Data != null)
                    {
                        var localeInformation = getUserLocale.Data as Dictionary<string, dynamic>;
                        if (localeInformation != null && localeInformation.Count > 0 && localeInformation.ContainsKey("Id") && localeInformation["Id"] != null)
                        {
                            // The locale Id must be Guid text; anything else throws and falls back
                            // to the collection name.
                            var localeId = new Guid(localeInformation["Id"]!.ToString()!);
                            var i18nRequest = new DorravelWorkspaceComponentActionRequest
                            {
                                Action = Actions.Get().Provider().Database().GetRecords,
                                Data = new GetRecordsModel()
                                {
                                    Collection = "HWS_PLUGIN_INTTERNATIONALIZTION_I18N_I18N"
                                }
                            };
                            // The whole I18n collection is loaded and searched in memory for the
                            // key.
                            var i18nResult = await _componentContext.Actions.RunAction(i18nRequest);
                            if (i18nResult != null && i18nResult.Success && i18nResult.Data != null)
                            {
                                var i18nRecords = i18nResult.Data as List<Dictionary<string, dynamic>>;
                                // These comparisons use dynamic values, so equality is bound
                                // against the runtime type each stored value has.
                                if (i18n != null && i18nRecords != null && i18nRecords.Count > 0 && i18nRecords.Any(x => x.ContainsKey("Label") && x["Label"] == i18n))
                                {
                                    var label = i18nRecords.FirstOrDefault(x => x.ContainsKey("Label") && x["Label"] == i18n)!;
                                    if (label != null && label.ContainsKey("Id"))
                                    {
                                        var i18nId = new Guid(label["Id"]!.ToString()!);
                                        var i18nTranslationsRequest = new DorravelWorkspaceComponentActionRequest
                                        {
                                            Action = Actions.Get().Provider().Database().GetRecords,
                                            Data = new GetRecordsModel()
                                            {
                                                Collection = "HWS_PLUGIN_INTTERNATIONALIZTION_I18N_TRANSLATIONS"
                                            }
                                        };
                                        // All translations are loaded; the match needs both the
                                        // I18n Id and the Locale Id.
                                        var translationsResult = await _componentContext.Actions.RunAction(i18nTranslationsRequest);
                                        if (translationsResult != null && translationsResult.Success && translationsResult.Data != null)
                                        {
                                            var translations = translationsResult.Data as List<Dictionary<string, dynamic>>;
                                            if (translations != null && translations.Any(x => x.ContainsKey("I18n") && x.ContainsKey("Locale") && x["I18n"] == i18nId && x["Locale"] == localeId))
                                            {
                                                var translation = translations.FirstOrDefault(x => x.ContainsKey("I18n") && x.ContainsKey("Locale") && x["I18n"] == i18nId && x["Locale"] == localeId);
                                                string? labelTranslation = translation?["Translation"];
                                                if (!string.IsNullOrWhiteSpace(labelTranslation))
                                                    collectionLabel = labelTranslation;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return collectionLabel;
        }
        catch (Exception)
        {
            return collection;
        }
    }

    /// <summary>
    /// Writes header row index 1 and the matching table column list. Each header is the attribute
    /// name, then " [datatype]" and " (info)" when those are non-blank. For example, a required
    /// Integer attribute Qty with no enum description becomes "Qty [Integer] (Required)". Table
    /// column names equal the header cell texts, and ids run from 1. Import reads the name back by
    /// taking the text before the first space or "[".
    /// </summary>
    private static void CreateTableColumns(ISheet excelSheet, CT_Table ctTable, List<AttributeInfo> attributes, Dictionary<string, Dictionary<string, string>> lookupAttributesSettingsDictionary, Dictionary<string, List<AttributeInfo>> lookupCollectionAttributes)
    {
        var headerRow = excelSheet.CreateRow(1);
        // The column list is replaced outright, so calling this again rebuilds the columns rather
        // than appending to them.
        ctTable.tableColumns = new();
        if (ctTable.tableColumns.tableColumn == null)
        {
            ctTable.tableColumns.tableColumn = new List<CT_TableColumn>();
        }

        for (int index = 0; index < attributes.Count; index++)
        {
            var columnName = attributes[index].Name;
            var datatype = GetDatatype(attributes[index], lookupAttributesSettingsDictionary, lookupCollectionAttributes);
            var columnInfo = GetColumnInfo(attributes[index], lookupAttributesSettingsDictionary);

            string headerText = "";
            if (!string.IsNullOrWhiteSpace(columnName))
            {
                headerText = columnName;
            }

            if (!string.IsNullOrWhiteSpace(datatype))
            {
                headerText = headerText + " [" + datatype + "]";
            }

            if (!string.IsNullOrWhiteSpace(columnInfo))
            {
                headerText = headerText + " (" + columnInfo + ")";
            }

            headerRow.CreateCell(index).SetCellValue(headerText);

            ctTable.tableColumns.tableColumn.Add(new CT_TableColumn
            {
                id = (uint)(index + 1),
                name = headerText
            });
        }
    }

    /// <summary>
    /// Gives the datatype text shown in a header. Non-foreign attributes use their own datatype. A
    /// foreign attribute with a non-blank LookupAttribute shows that attribute's datatype in the
    /// foreign collection, because its cells hold lookup values. If the foreign metadata or the
    /// attribute is not found, the text is empty. A blank LookupAttribute falls back to the
    /// attribute's own datatype. A foreign key with no settings entry gets an empty text.
    /// </summary>
    private static string GetDatatype(AttributeInfo attribute, Dictionary<string, Dictionary<string, string>> lookupAttributesSettingsDictionary, Dictionary<string, List<AttributeInfo>> lookupCollectionAttributes)
    {
        string datatype = String.Empty;
        if (attribute.IsForeignKey)
        {
            if (lookupAttributesSettingsDictionary.ContainsKey(attribute.Name))
            {
                var lookupAttribute = lookupAttributesSettingsDictionary[attribute.Name]?["LookupAttribute"];
                if (!string.IsNullOrWhiteSpace(lookupAttribute))
                {
                    if (lookupCollectionAttributes.ContainsKey(attribute.ForeignCollection))
                    {
                        var foreignAttributes = lookupCollectionAttributes[attribute.ForeignCollection] ?? [];
                        if (foreignAttributes.Count > 0)
                        {
                            var foreignAttribute = foreignAttributes.FirstOrDefault(x => x.Name == lookupAttribute);
                            if (foreignAttribute != null)
                            {
                                datatype = GetEnumDescription(foreignAttribute.Datatype);
                            }
                        }
                    }
                }
                else
                {
                    datatype = GetEnumDescription(attribute.Datatype);
                }
            }
        }
        else
        {
            datatype = GetEnumDescription(attribute.Datatype);
        }
        return datatype;
    }

    /// <summary>
    /// Builds the constraint text. The attribute named exactly "Id" is always "Identity, Unique".
    /// Others join "Required", "Unique" and "Foreign Attribute: Collection-&gt;Attribute" with ",
    /// ". For example, a required CustomerId pointing to Customers with LookupAttribute Name gives
    /// "Required, Foreign Attribute: Customers-&gt;Name".
    /// </summary>
    private static string GetColumnInfo(AttributeInfo attribute, Dictionary<string, Dictionary<string, string>> lookupAttributesSettingsDictionary)
    {
        string info = string.Empty;

        if (attribute.Name == "Id")
        {
            info = "Identity, Unique";
        }
        else
        {
            if (attribute.IsRequired)
                info += "Required";

            if (attribute.IsUnique)
            {
                if (!string.IsNullOrEmpty(info))
                    info += ", ";
                info += "Unique";
            }

            if (attribute.IsForeignKey)
            {
                var foreignAttributeName = lookupAttributesSettingsDictionary.ContainsKey(attribute.Name) ? lookupAttributesSettingsDictionary[attribute.Name]?["LookupAttribute"] : null;
                if (!string.IsNullOrEmpty(info))
                    info += ", ";
                // The target shown is the lookup attribute when settings exist, otherwise the
                // attribute's own `ForeignName`.
                info += $"Foreign Attribute: {attribute.ForeignCollection}->{foreignAttributeName ?? attribute.ForeignName}";
            }
        }

        return info;
    }

    /// <summary>
    /// Uses the enum field's `DescriptionAttribute` text when present, otherwise the enum member
    /// name.
    /// </summary>
    private static string GetEnumDescription(Enum value)
    {
        var field = value.GetType().GetField(value.ToString());
        var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field!, typeof(DescriptionAttribute))!;
        return attribute == null ? value.ToString() : attribute.Description;
    }

    /// <summary>
    /// Turns a value into the cell text; every path returns a string. Arrays become bracketed comma
    /// lists: int[] {1,2} gives "[1,2]" and bool[] {true,false} gives "[true,false]". Image bytes
    /// become numbers such as "[255,0]". These forms are what `ParseData` reads back with JSON for
    /// the Image and array types. StringArray has no case there, so its bracketed text is imported
    /// as a plain string.
    /// </summary>
    private static object SetCellValue(object? value, AttributeDataType dataType)
    {
        if (dataType == AttributeDataType.Image)
        {
            if (value is uint[])
            {
                return value == null ? "" : "[" + string.Join(",", (value as uint[])!) + "]";
            }

            if (value is byte[])
            {
                return value == null ? "" : "[" + string.Join(",", (value as byte[])!.Select(b => b.ToString())) + "]";
            }

            // An Image value that is neither uint[] nor byte[] is written as empty text.
            return "";
        }
        else if (dataType == AttributeDataType.IntegerArray)
        {
            return value == null ? "" : "[" + string.Join(",", (value as int[])!) + "]";
        }
        else if (dataType == AttributeDataType.BooleanArray)
        {
            return value == null ? "" : "[" + string.Join(",", (value as bool[])!.Select(b => b ? "true" : "false")) + "]";
        }
        else if (dataType == AttributeDataType.StringArray)
        {
            return value == null ? "" : "[" + string.Join(",", (value as string[])!) + "]";
        }
        // Null becomes an empty cell for every other datatype.
        return value == null ? "" : value.ToString()!;
    }

    /// <summary>
    /// Reads the user Id, collection information, attributes and lookup tables, then validates the
    /// file and parses the first sheet into records. Every row is parsed before anything is
    /// written, so a parse error in any row ends the import with nothing stored. After that, rows
    /// with an existing Id are updated one by one, unknown Ids are inserted one by one, and rows
    /// without an Id are inserted in one batch.
    /// </summary>
    private async Task<APIResult> ImportExcelCore(object obj, IFormFile? file = null, List<IFormFile>? formFiles = null)
    {
        var option = ActionHelper.DeserializeSingleValue<ImportExcelModel>(obj);
        var collection = option?.Collection ?? string.Empty;
        var context = _contextAccessor.HttpContext!;
        var includeDefaultAttributes = option?.IncludeDefaultAttributes ?? false;
        try
        {
            if (string.IsNullOrWhiteSpace(collection))
                return ErrorCodes.Get().ImportExportApp().COLLECTION_NOT_VALID.GetAPIResult();

            // A missing file is rejected here before any lookups run.
            if (file == null)
                return ErrorCodes.Get().ImportExportApp().FILE_NOT_VALID.GetAPIResult();

            var userId = Guid.Empty;

            var httpContextUser = context.User;

            // The authentication provider maps the request user to an Id. On failure `userId`
            // stays `Guid.Empty` and is still passed to default-attribute filling and to inserts.
            var getUserIdActionRequest = new DorravelWorkspaceComponentActionRequest
            {
                Action = Actions.Get().Provider().Authentication().GetUserId,
                Data = new GetUserIdModel
                {
                    User = httpContextUser
                }
            };
            var getUserIdResult = await _componentContext.Actions.RunAction(getUserIdActionRequest);
            if (getUserIdResult.Success && getUserIdResult.Data != null)
            {
                userId = (Guid)getUserIdResult.Data;
            }

            var collectionInformationRequest = new DorravelWorkspaceComponentActionRequest
            {
                Action = Actions.Get().Provider().Database().GetRecords,
                Data = new GetRecordsModel()
                {
                    Collection = "HWS_PROVIDER_DATABASE_COLLECTION_INFORMATION"
                }
            };

            // A failed registry or attribute call is returned unchanged, so the caller sees the
            // provider's own error.
            var collectionInformationResult = await _componentContext.Actions.RunAction(collectionInformationRequest);

            if (!collectionInformationResult.Success || collectionInformationResult.Data == null)
            {
                return collectionInformationResult;
            }

            var collectionInformation = collectionInformationResult.Data as List<Dictionary<string, object>>;

            var getCollectionAttributesRequest = new DorravelWorkspaceComponentActionRequest
            {
                Action = Actions.Get().Provider().Database().GetCollectionAttributes,
                Data = new GetCollectionAttributesModel()
                {
                    Collection = collection
                }
            };

            var getCollectionAttributesResult = await _componentContext.Actions.RunAction(getCollectionAttributesRequest);
            if (!getCollectionAttributesResult.Success || getCollectionAttributesResult.Data == null)
            {
                return getCollectionAttributesResult;
            }

            var collectionAttributes = getCollectionAttributesResult.Data as List<AttributeInfo>;

            // Get lookup attributes settings and collection data
            var lookupAttributesSettingsDictionary = GetLookupAttributesSettingsDictionary(collectionAttributes!, collectionInformation!);
            // Lookup records for every foreign collection are loaded before the file is opened,
            // and are used to turn lookup text back into stored values.
            var lookupCollectionData = await GetLookupCollectionData(collectionAttributes!);

            // A null file was already rejected above, so only a zero-length upload reaches this
            // branch.
            if (file == null || file.Length == 0)
                return ErrorCodes.Get().ImportExportApp().NO_FILE_PROVIDED.GetAPIResult();

            // Only the lowercased extension is checked; content that NPOI cannot parse is reported
            // below as FILE_READ_ERROR.
            var ext = Path.GetExtension(file.FileName).ToLower();
            if (ext != ".xls" && ext != ".xlsx")
            {
                return ErrorCodes.Get().ImportExportApp().FILE_FORMAT_NOT_SUPPORTED.GetAPIResult("Invalid file format. Please upload an Excel file (.xls or .xlsx).");
            }

            using (var ms = new MemoryStream())
            {
                file.CopyTo(ms); // synchronous copy
                // `CopyTo` leaves the position at the end; without this reset the workbook
                // constructor would read from the end of the stream.
                ms.Position = 0;

                ISheet? sheet;
                try
                {
                    // HSSF reads .xls and XSSF reads .xlsx; only the first sheet is imported in
                    // either case.
                    if (ext == ".xls")
                    {
                        // HSSF for .xls
                        var hWorkbook = new NPOI.HSSF.UserModel.HSSFWorkbook(ms);
                        sheet = hWorkbook.GetSheetAt(0);
                    }
                    else
                    {
                        // XSSF for .xlsx
                        var xWorkbook = new XSSFWorkbook(ms);
                        sheet = xWorkbook.GetSheetAt(0);
                    }
                }
                catch (Exception exception)
                {
                    Console.WriteLine($"[Error] {exception}");
                    return ErrorCodes.Get().ImportExportApp().FILE_READ_ERROR.GetAPIResult(exception.Message);
                }

                if (sheet == null || sheet.PhysicalNumberOfRows == 0)
                    return ErrorCodes.Get().ImportExportApp().FILE_EMPTY.GetAPIResult();

                var records = new List<Dictionary<string, object>>();

                if ((collectionAttributes?.Count ?? 0) == 0)
                {
                    return ErrorCodes.Get().ImportExportApp().COLLECTION_ATTRIBUTES_NOT_FOUND.GetAPIResult();
                }

                // A header failure reports the unknown column names when the best candidate row
                // had any; otherwise it explains the expected template layout.
                if (!TryGetImportHeaders(sheet, collectionAttributes!, out var headerRowIndex, out var headers, out var invalidHeaders))
                {
                    if (invalidHeaders.Count > 0)
                    {
                        return ErrorCodes.Get().ImportExportApp().INVALID_HEADER.GetAPIResult(
                            string.Join(", ", invalidHeaders) ?? "");
                    }

                    return ErrorCodes.Get().ImportExportApp().NO_COLUMN_HEADER_FOUND.GetAPIResult(
                        "Use the downloaded import template. Row 1 is the collection title, row 2 contains column headers, and data starts on row 3.");
                }

                // Every required attribute must appear as a column, compared without regard to
                // case. For example, with Name and Email required and only a Name column present,
                // the result is REQUIRED_ATTRIBUTE_MISSING "Email". Only the presence of the
                // column is checked here, not its cell values.
                var requiredAttributeNames = collectionAttributes!
                    .Where(attr => attr.IsRequired)
                    .Select(attr => attr.Name)
                    .ToList();
                var mappedHeaders = headers
                    .Where(h => !string.IsNullOrEmpty(h))
                    .Select(h => h!)
                    .ToList();
                var missingRequiredAttributes = requiredAttributeNames
                    .Where(required => !mappedHeaders.Any(h => string.Equals(h, required, StringComparison.OrdinalIgnoreCase)))
                    .ToList();
                if (missingRequiredAttributes.Count > 0)
                {
                    return ErrorCodes.Get().ImportExportApp().REQUIRED_ATTRIBUTE_MISSING.GetAPIResult(
                        string.Join(", ", missingRequiredAttributes) ?? "");
                }

                // Read data rows starting from row 3 (row 1 = collection title, row 2 = headers)
                for (int rowIndex = headerRowIndex + 1; rowIndex <= sheet.LastRowNum; rowIndex++)
                {
                    var dataRow = sheet.GetRow(rowIndex);
                    // Rows that are absent, or whose cells are all blank, are skipped, so gaps in
                    // the sheet do not create empty records.
                    if (dataRow == null || dataRow.Cells.All(d => d == null || d.CellType == CellType.Blank)) continue;

                    var curRecord = new Dictionary<string, object>();

                    // Map header to cell value
                    for (int colIndex = 0; colIndex < headers.Count; colIndex++)
                    {
                        var headerName = headers[colIndex];
                        if (string.IsNullOrEmpty(headerName)) continue; // skip empty/unrecognized columns

                        // Blank or whitespace cells are stored as null under their header, so the
                        // key exists but later parsing skips it. Cells to the right of the last
                        // header are never read.
                        var cell = dataRow.GetCell(colIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK);
                        string? cellValue = cell is not null && !string.IsNullOrWhiteSpace(cell.ToString()) ? cell.ToString() : null;

                        curRecord[headerName] = cellValue!;
                    }

                    // Default attributes come from `Attributes.DefaultAttributes`. Without
                    // `includeDefaultAttributes` they are dropped from the row, so the sheet
                    // cannot set them. With it they are kept as text and skipped by the typing
                    // loop below.
                    var defaultAttributeNames = GetDefaultAttributeNames();
                    if (!includeDefaultAttributes)
                    {
                        curRecord = curRecord
                            .Where(kv => !defaultAttributeNames.Contains(kv.Key))
                            .ToDictionary(kv => kv.Key, kv => kv.Value);
                    }

                    foreach (var attribute in collectionAttributes!)
                    {
                        string key = attribute.Name;
                        if (includeDefaultAttributes && defaultAttributeNames.Contains(key)) continue;

                        if (curRecord.ContainsKey(key))
                        {
                            // Handle foreign key lookups
                            if (attribute.IsForeignKey && !string.IsNullOrWhiteSpace(attribute.ForeignCollection))
                            {
                                // A blank foreign value removes the key entirely, so the insert or
                                // update carries no value for it.
                                if (curRecord[key] == null || string.IsNullOrWhiteSpace(curRecord[key]?.ToString()))
                                {
                                    curRecord.Remove(key);
                                    continue;
                                }

                                var foreignCollection = attribute.ForeignCollection;
                                var foreignName = attribute.ForeignName ?? "Id";
                                var lookupAttribute = lookupAttributesSettingsDictionary.TryGetValue(attribute.Name, out var lookupSettings)
                                    && lookupSettings.TryGetValue("LookupAttribute", out var la) && !string.IsNullOrWhiteSpace(la)
                                        ? la
                                        : foreignName;

                                // The lookup text is matched against the lookup attribute without
                                // regard to case. For example, the cell "acme" matches a Customers
                                // record whose Name is "ACME", and the cell is replaced by that
                                // record's ForeignName value, such as its Id. With no match the
                                // cell text stays, and `ParseData` then parses it by the
                                // attribute's datatype.
                                if (lookupCollectionData.ContainsKey(foreignCollection))
                                {
                                    // Find matching record in the lookup collection
                                    var foreignRecord = lookupCollectionData[foreignCollection]
                                        .FirstOrDefault(x => x.ContainsKey(lookupAttribute) &&
                                                           string.Equals(x[lookupAttribute]?.ToString(),
                                                           curRecord[key]?.ToString(), StringComparison.OrdinalIgnoreCase));

                                    if (foreignRecord != null && TryGetLookupValue(foreignRecord, foreignName, lookupAttribute, out var lookupValue))
                                    {
                                        // Replace the name value with the actual ID from the foreign collection
                                        curRecord[attribute.Name] = lookupValue!;
                                    }
                                }

                                // Parsing runs after the lookup, so a UniqueIdentifier foreign key
                                // receives a Guid whether the cell held the Id itself or a
                                // resolved name.
                                ParseData(curRecord, key, attribute);
                            }
                            else
                            {
                                ParseData(curRecord, key, attribute);
                            }
                        }
                    }

                    records.Add(curRecord);
                }

                // Separate records into update and insert batches
                var recordsToUpdate = new List<Dictionary<string, object>>();
                var recordsToInsert = new List<Dictionary<string, object>>();

                // A row with non-blank Id text is an update candidate. Any other row gets
                // create-mode defaults and joins the batch insert.
                foreach (var record in records)
                {
                    if (record.ContainsKey("Id") && record["Id"] != null && !string.IsNullOrWhiteSpace(record["Id"]!.ToString()))
                    {
                        recordsToUpdate.Add(record);
                    }
                    else
                    {
                        PrepareDefaultAttributes(record, userId, isCreateMode: true, includeDefaultAttributes);
                        recordsToInsert.Add(record);
                    }
                }

                // Loads the target collection under the same policy filters as export. An Id
                // outside the caller's scope is not found, so that row is inserted rather than
                // updated. If this call fails, the list is empty and every candidate goes to the
                // insert branch.
                if (recordsToUpdate.Any())
                {
                    var collectionRequest = new DorravelWorkspaceComponentActionRequest
                    {
                        Action = Actions.Get().Provider().Database().GetRecords,
                        Data = new GetRecordsModel()
                        {
                            Collection = collection,
                            // The same policy filters as export, so an Id outside the caller's
                            // scope is not found and is not updated.
                            Parameters = (context.Items["PolicyConditions"] as Dictionary<string, object?> ?? []).Select(item => new DatabaseQuerySearchItem() { Name = item.Key, Value = item.Value, Condition = AttributeCondition.EQUALS, CaseSensitive = false }).ToList()
                        }
                    };
                    // The target collection, within those filters, is loaded just to check which
                    // Ids exist.
                    var collectionResult = await _componentContext.Actions.RunAction(collectionRequest);
                    var collectionRecords = collectionResult.Data as List<Dictionary<string, dynamic>> ?? new();

                    foreach (var record in recordsToUpdate)
                    {
                        // Both sides are compared as parsed Guids, so differences in letter case
                        // or text form of the same Id still match.
                        Guid? recordId = Guid.Parse(record["Id"]?.ToString()!);
                        var recordExists = collectionRecords.FirstOrDefault(r => r.ContainsKey("Id") && Guid.Parse(r["Id"].ToString()) == recordId);
                        if (recordExists != null)
                        {
                            // Existing rows get update-mode defaults. Rows are written one at a
                            // time, and the first failure returns at once; rows written before it
                            // stay written, and the batch insert below does not run.
                            PrepareDefaultAttributes(record, userId, isCreateMode: false, includeDefaultAttributes);
                            var updateRecordByIdRequest = new DorravelWorkspaceComponentActionRequest
                            {
                                Action = Actions.Get().Provider().Database().UpdateRecordById,
                                Data = new UpdateRecordByIdModel()
                                {
                                    Collection = collection,
                                    Id = recordId ?? Guid.Empty,
                                    Data = record
                                }
                            };
                            var updateRecordByIdResult = await _componentContext.Actions.RunAction(updateRecordByIdRequest);
                            // The error text is the record Id, then ", message" when the provider
                            // gave one, then ": additional information" when present.
                            if (!updateRecordByIdResult.Success)
                                return ErrorCodes.Get().ImportExportApp().CANNOT_UPDATE_RECORDS_WITH_ID.GetAPIResult(recordId.ToString() + (string.IsNullOrWhiteSpace(updateRecordByIdResult.Message) ? "" : ", " + updateRecordByIdResult.Message) + (!string.IsNullOrWhiteSpace(updateRecordByIdResult.AdditionalErrorInformation) ? ": " + updateRecordByIdResult.AdditionalErrorInformation : ""));
                        }
                        else
                        {
                            // An Id that was not found is inserted with create-mode defaults
                            // through a single insert, keeping the Id from the sheet.
                            PrepareDefaultAttributes(record, userId, isCreateMode: true, includeDefaultAttributes);
                            var insertRecordRequest = new DorravelWorkspaceComponentActionRequest
                            {
                                Action = Actions.Get().Provider().Database().InsertRecord,
                                Data = new InsertRecordModel()
                                {
                                    Collection = collection,
                                    Data = record,
                                    UserId = userId
                                }
                            };
                            var insertRecordResult = await _componentContext.Actions.RunAction(insertRecordRequest);
                            if (!insertRecordResult.Success)
                                return insertRecordResult;
                        }
                    }
                }

                // Rows without an Id are sent in one `InsertMultipleRecords` call after all
                // updates have succeeded.
                if (recordsToInsert.Any())
                {
                    var insertRecordRequest = new DorravelWorkspaceComponentActionRequest
                    {
                        Action = Actions.Get().Provider().Database().InsertMultipleRecords,
                        Data = new InsertMutipleRecordsModel()
                        {
                            Collection = collection,
                            Data = recordsToInsert,
                            UserId = userId
                        }
                    };
                    var insertMultipleRecordsResult = await _componentContext.Actions.RunAction(insertRecordRequest);
                    if (!insertMultipleRecordsResult.Success)
                        return insertMultipleRecordsResult;
                }
                return SuccessCodes.Get().ImportExportApp().RECORDS_IMPORTED_SUCCESSFULLY.GetAPIResult();
            }
        }
        catch (DorravelWorkspaceException ex)
        {
            // Workspace exceptions keep their own result. Anything else, including `ParseData`'s
            // "Error parsing {key}" exception, becomes a GENERIC error with its message.
            return ex.GetAPIResult();
        }
        catch (Exception ex)
        {
            return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(ex.Message);
        }
    }

    /// <summary>
    /// Finds the header row among at most the first three rows, from `FirstRowNum` to `FirstRowNum
    /// + 2`, capped at `LastRowNum`. It keeps the accepted row with the most recognized headers;
    /// ties keep the earlier row. In the template the title row is rejected because its text is no
    /// attribute, and row index 1 wins, so data starts at index 2. If the winning row also has
    /// unknown headers, the whole sheet is refused.
    /// </summary>
    private static bool TryGetImportHeaders(ISheet sheet, List<AttributeInfo> collectionAttributes, out int headerRowIndex, out List<string?> headers, out List<string> invalidHeaders)
    {
        headerRowIndex = -1;
        headers = [];
        invalidHeaders = [];

        // Maps each attribute name, without regard to case, to the first attribute's exact
        // spelling, so the headers "email" and "EMAIL" both resolve to the stored name.
        var validAttributeNames = collectionAttributes
            .GroupBy(attr => attr.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First().Name, StringComparer.OrdinalIgnoreCase);

        int bestRowIndex = -1;
        var bestHeaders = new List<string?>();
        int bestMatchCount = 0;

        // In two-row header templates, row 1 (collection title) appears first; keep scanning for the
        // actual column-header row that contains recognized attribute names.
        var headerRowSearchEnd = Math.Min(sheet.FirstRowNum + 2, sheet.LastRowNum);
        for (int rowIndex = sheet.FirstRowNum; rowIndex <= headerRowSearchEnd; rowIndex++)
        {
            var candidateRow = sheet.GetRow(rowIndex);
            if (candidateRow == null) continue;

            if (TryParseHeaderRow(candidateRow, validAttributeNames, out var candidateHeaders, out var candidateInvalidHeaders, out var matchCount))
            {
                if (matchCount > bestMatchCount)
                {
                    bestMatchCount = matchCount;
                    bestRowIndex = rowIndex;
                    bestHeaders = candidateHeaders;
                    invalidHeaders = candidateInvalidHeaders;
                }
            }
        }

        if (bestRowIndex < 0 || bestMatchCount == 0)
        {
            return false;
        }

        if (invalidHeaders.Count > 0)
        {
            return false;
        }

        headerRowIndex = bestRowIndex;
        headers = bestHeaders;
        return true;
    }

    /// <summary>
    /// Parses one candidate row into a header list aligned with the column positions. Blank cells
    /// become null placeholders. Text that yields no name, or a name repeated in the row, rejects
    /// the whole row. Unknown names are collected as invalid and stored as null. The row is
    /// accepted only when at least one header is recognized.
    /// </summary>
    private static bool TryParseHeaderRow(IRow row, Dictionary<string, string> validAttributeNames, out List<string?> headers, out List<string> invalidHeaders, out int matchCount)
    {
        headers = [];
        invalidHeaders = [];
        matchCount = 0;
        var seenHeaders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        int lastNonEmptyCellIndex = -1;

        // `LastCellNum` is one past the last cell index and -1 for a row with no cells, in which
        // case the loop does not run and the row is rejected below.
        for (int colIndex = 0; colIndex < row.LastCellNum; colIndex++)
        {
            var cell = row.GetCell(colIndex, MissingCellPolicy.CREATE_NULL_AS_BLANK);
            var cellValue = cell?.ToString()?.Trim();

            if (string.IsNullOrWhiteSpace(cellValue))
            {
                headers.Add(null);
                continue;
            }

            lastNonEmptyCellIndex = colIndex;

            var normalizedAttribute = ParseImportColumnName(cellValue, validAttributeNames.Keys);
            if (string.IsNullOrWhiteSpace(normalizedAttribute))
            {
                return false;
            }

            // Duplicates are found after normalizing, so "Name [Text]" and "name" in one row count
            // as the same column and reject the row.
            if (!seenHeaders.Add(normalizedAttribute))
            {
                return false;
            }

            if (validAttributeNames.TryGetValue(normalizedAttribute, out var resolvedName))
            {
                headers.Add(resolvedName);
                matchCount++;
            }
            else
            {
                invalidHeaders.Add(normalizedAttribute);
                headers.Add(null);
            }
        }

        if (lastNonEmptyCellIndex < 0)
        {
            return false;
        }

        // Trailing placeholders are cut off. For example, [Name, blank, Email, blank] becomes
        // [Name, null, Email].
        headers = [.. headers.Take(lastNonEmptyCellIndex + 1)];
        return headers.Any(header => !string.IsNullOrEmpty(header));
    }

    /// <summary>
    /// Collapses runs of whitespace to single spaces, then returns the attribute with a matching
    /// name regardless of case. Failing that, it returns the longest attribute name that the text
    /// starts with and that is followed by the end, a space or "[", so "CustomerId
    /// [UniqueIdentifier] (Required)" yields CustomerId rather than Customer. Otherwise it returns
    /// the first word, which can never equal a valid name, so the caller records it as invalid.
    /// </summary>
    private static string? ParseImportColumnName(string cellValue, IEnumerable<string> validAttributeNames)
    {
        var normalizedValue = string.Join(" ", cellValue.Split((char[])null!, StringSplitOptions.RemoveEmptyEntries));
        if (string.IsNullOrWhiteSpace(normalizedValue))
        {
            return null;
        }

        var exactMatch = validAttributeNames.FirstOrDefault(name => string.Equals(name, normalizedValue, StringComparison.OrdinalIgnoreCase));
        if (!string.IsNullOrWhiteSpace(exactMatch))
        {
            return exactMatch;
        }

        foreach (var attributeName in validAttributeNames.OrderByDescending(name => name.Length))
        {
            if (normalizedValue.StartsWith(attributeName, StringComparison.OrdinalIgnoreCase) &&
                (normalizedValue.Length == attributeName.Length ||
                 normalizedValue[attributeName.Length] == ' ' ||
                 normalizedValue[attributeName.Length] == '['))
            {
                return attributeName;
            }
        }

        return normalizedValue.Split(' ')[0];
    }

    /// <summary>
    /// Builds one entry per foreign-key attribute name: its foreign collection, its ForeignName
    /// (default "Id"), and a LookupAttribute. The LookupAttribute comes from the foreign
    /// collection's registry record when that record has a non-null value, and is ForeignName
    /// otherwise. For example, CustomerId pointing to Customers, whose record sets LookupAttribute
    /// "Name", gives {Customers, Id, Name}. A repeated attribute name keeps the first entry.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>> GetLookupAttributesSettingsDictionary(List<AttributeInfo> attributes, List<Dictionary<string, object>> collectionInformation)
    {
        var dict = new Dictionary<string, Dictionary<string, string>>();
        foreach (var attribute in attributes)
        {
            if (attribute.IsForeignKey && attribute.ForeignCollection != null && !dict.ContainsKey(attribute.Name))
            {
                var foreignName = attribute.ForeignName ?? "Id";

                // Check collection info for LookupAttribute override
                if (collectionInformation.Any(x => x["Collection"].ToString() == attribute.ForeignCollection))
                {
                    var collectionInfoItem = collectionInformation.FirstOrDefault(x => x["Collection"].ToString() == attribute.ForeignCollection);
                    if (collectionInfoItem != null && collectionInfoItem.TryGetValue("LookupAttribute", out var val))
                    {
                        var infoValue = val?.ToString();
                        foreignName = infoValue ?? foreignName;
                    }
                }

                var lookupInfo = new Dictionary<string, string>
                {
                    { "ForeignCollection", attribute.ForeignCollection },
                    { "ForeignName", attribute.ForeignName ?? "Id" },
                    { "LookupAttribute", foreignName ?? "Id" }
                };
                dict.Add(attribute.Name, lookupInfo);
            }
        }
        return dict;
    }

    /// <summary>
    /// Loads all records of each distinct foreign collection with one unfiltered `GetRecords` call.
    /// A failed call leaves that collection out, so callers keep raw values. A later attribute
    /// pointing to the same collection then requests it again.
    /// </summary>
    private async Task<Dictionary<string, List<Dictionary<string, object>>>> GetLookupCollectionData(List<AttributeInfo> attributes)
    {
        var lookupCollectionData = new Dictionary<string, List<Dictionary<string, object>>>();
        foreach (var attribute in attributes)
        {
            if (attribute.IsForeignKey && attribute.ForeignCollection != null && !lookupCollectionData.ContainsKey(attribute.ForeignCollection))
            {
                var getLookupCollectionDataRequest = new DorravelWorkspaceComponentActionRequest
                {
                    Action = Actions.Get().Provider().Database().GetRecords,
                    Data = new GetRecordsModel()
                    {
                        Collection = attribute.ForeignCollection
                    }
                };
                var lookupDataResult = await _componentContext.Actions.RunAction(getLookupCollectionDataRequest);
                if (lookupDataResult.Success && lookupDataResult.Data != null)
                {
                    lookupCollectionData.Add(attribute.ForeignCollection, lookupDataResult.Data as List<Dictionary<string, object>>);
                }
            }
        }
        return lookupCollectionData;
    }

    /// <summary>
    /// Loads attribute metadata for each distinct foreign collection; export uses it only to show
    /// the lookup attribute's datatype in headers. A failed call leaves the collection out, and
    /// that header gets no datatype.
    /// </summary>
    private async Task<Dictionary<string, List<AttributeInfo>>> GetLookupCollectionAttributes(List<AttributeInfo> attributes)
    {
        var lookupCollectionAttributes = new Dictionary<string, List<AttributeInfo>>();
        foreach (var attribute in attributes)
        {
            if (attribute.IsForeignKey && attribute.ForeignCollection != null && !lookupCollectionAttributes.ContainsKey(attribute.ForeignCollection))
            {
                var getLookupCollectionAttributesRequest = new DorravelWorkspaceComponentActionRequest
                {
                    Action = Actions.Get().Provider().Database().GetCollectionAttributes,
                    Data = new GetCollectionAttributesModel()
                    {
                        Collection = attribute.ForeignCollection
                    }
                };
                var lookupCollectionAttributesResult = await _componentContext.Actions.RunAction(getLookupCollectionAttributesRequest);
                if (lookupCollectionAttributesResult.Success && lookupCollectionAttributesResult.Data != null)
                {
                    lookupCollectionAttributes.Add(attribute.ForeignCollection, lookupCollectionAttributesResult.Data as List<AttributeInfo>);
                }
            }
        }
        return lookupCollectionAttributes;
    }

    /// <summary>
    /// Builds a new set on every call, compared without regard to case, from the "Name" of each
    /// default attribute description.
    /// </summary>
    private static HashSet<string> GetDefaultAttributeNames()
    {
        return Attributes.DefaultAttributes.Descriptions
            .Select(x => x["Name"])
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Does nothing unless default attributes are included. Otherwise it keeps default values the
    /// sheet filled in, removes blank ones so they are absent rather than empty, and then lets
    /// `Attributes.AppendDefaultAttributes` fill defaults for create or update mode with the
    /// importing user's Id.
    /// </summary>
    private static void PrepareDefaultAttributes(Dictionary<string, object> record, Guid userId, bool isCreateMode, bool includeDefaultAttributes)
    {
        if (!includeDefaultAttributes)
        {
            return;
        }

        foreach (var defaultAttribute in GetDefaultAttributeNames())
        {
            if (record.TryGetValue(defaultAttribute, out var value))
            {
                if (value != null && !string.IsNullOrWhiteSpace(value?.ToString()))
                    continue;
                record.Remove(defaultAttribute);
            }
        }

        Attributes.AppendDefaultAttributes(record, userId, isCreateMode);
    }

    /// <summary>
    /// Picks the value that replaces the lookup text, in priority order: the record's ForeignName
    /// value, then its "Id", then the lookup attribute itself when that differs from ForeignName.
    /// For example, with ForeignName "Code" absent from the record but "Id" present, the Id is
    /// used. Null values are skipped at each step.
    /// </summary>
    private static bool TryGetLookupValue(Dictionary<string, object> lookupData, string foreignName, string lookupAttribute, out object? value)
    {
        if (lookupData.TryGetValue(foreignName, out value) && value != null)
        {
            return true;
        }

        if (lookupData.TryGetValue("Id", out value) && value != null)
        {
            return true;
        }

        if (!string.Equals(foreignName, lookupAttribute, StringComparison.OrdinalIgnoreCase) &&
            lookupData.TryGetValue(lookupAttribute, out value) && value != null)
        {
            return true;
        }

        value = null;
        return false;
    }

    /// <summary>
    /// Converts one text value in place by the attribute's datatype name. Null values and datatypes
    /// without a case, such as plain text or StringArray, are left unchanged. Any parse failure is
    /// rethrown as "Error parsing {key}: ..." with the original as inner exception. The whole
    /// import fails on it, since rows are parsed before any write.
    /// </summary>
    public void ParseData(Dictionary<string, object> curRecord, string key, AttributeInfo attribute)
    {
        if (curRecord.ContainsKey(key) && curRecord[key] != null)
        {
            string dataTypeString = attribute.Datatype.ToString();
            try
            {
                switch (dataTypeString)
                {
                    case "UniqueIdentifier":
                        curRecord[key] = Guid.Parse(curRecord[key].ToString()!);
                        break;
                    case "Integer":
                        // Integer, Float, Decimal and Money parse with the current culture, so
                        // decimal and group separators follow the server's settings.
                        curRecord[key] = int.Parse(curRecord[key].ToString()!);
                        break;
                    case "Float":
                        curRecord[key] = float.Parse(curRecord[key].ToString()!);
                        break;
                    case "Decimal":
                        curRecord[key] = decimal.Parse(curRecord[key].ToString()!);
                        break;
                    case "DateTime":
                        string dateTimeString = curRecord[key].ToString()!.Trim();
                        // Exact formats are tried in order with the invariant culture. For an
                        // ambiguous day and month the month-first pattern succeeds first. Input
                        // without an offset is taken as UTC and returned as local time, so
                        // `ToUniversalTime` restores the same clock value as UTC.
                        string[] formats = {
                            "MM/dd/yyyy HH:mm:ss",
                            "yyyy-MM-dd HH:mm:ss",
                            "dd/MM/yyyy HH:mm:ss",
                            "yyyy-MM-dd"
                        };
                        if (DateTime.TryParseExact(dateTimeString, formats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var dateTimeValue))
                        {
                            curRecord[key] = dateTimeValue.ToUniversalTime();
                        }
                        else
                        {
                            // The fallback uses the current culture without a style. An
                            // unspecified kind is treated as local by `ToUniversalTime`, so the
                            // stored value shifts by the server's UTC offset.
                            curRecord[key] = DateTime.Parse(curRecord[key].ToString()!).ToUniversalTime();
                        }
                        break;
                    case "Boolean":
                        // Accepts only "true" or "false" in any letter case, matching how export
                        // writes booleans; values such as "1" or "yes" fail and abort the import.
                        curRecord[key] = bool.Parse(curRecord[key].ToString()!);
                        break;
                    case "Money":
                        curRecord[key] = decimal.Parse(curRecord[key].ToString()!);
                        break;
                    case "Image":
                        // Reads the JSON number list written by export and narrows each entry to a
                        // byte with the unchecked cast, so 256 becomes 0.
                        uint[] numbers = JsonSerializer.Deserialize<uint[]>(curRecord[key].ToString()!)!;
                        curRecord[key] = numbers.Select(x => (byte)x).ToArray();
                        break;
                    case "IntegerArray":
                        // Array values must be JSON arrays such as "[1,2]" or "[true,false]",
                        // which is the form export writes.
                        curRecord[key] = JsonSerializer.Deserialize<int[]>(curRecord[key].ToString()!)!;
                        break;
                    case "BooleanArray":
                        curRecord[key] = JsonSerializer.Deserialize<bool[]>(curRecord[key].ToString()!)!;
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error parsing {key}: {ex.Message}", ex);
            }
        }
    }

    /// <summary>
    /// Produces the import template by sending a copy of the payload with records switched off
    /// through `ExportExcel`, so the root scope handling applies and the file name gets the
    /// "Template_" prefix. Locale, parameters and select settings are copied over unchanged.
    /// </summary>
    public async Task<APIResult> GetTemplate(object obj)
    {
        try
        {
            var data = ActionHelper.DeserializeSingleValue<ExportExcelModel>(obj);
            var collection = data?.Collection ?? "";
            var excelData = new ExportExcelModel()
            {
                Collection = collection,
                RecordsInculded = false,
                Locale = data.Locale,
                Parameters = data.Parameters,
                SelectSettings = data.SelectSettings
            };
            return await ExportExcel(excelData);
        }
        catch (ArgumentException ex)
        {
            return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(ex.Message);
        }
        catch (InvalidOperationException ex)
        {
            return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(ex.Message);
        }
        catch (Exception ex)
        {
            return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(ex.Message);
        }
    }
}
