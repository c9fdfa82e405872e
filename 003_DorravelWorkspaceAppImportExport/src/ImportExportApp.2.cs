using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using Dorravel.Workspace.Abstractions.Core;
using Dorravel.Workspace.Abstractions.Providers.Database;
using Microsoft.AspNetCore.Http;
using System.ComponentModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.HSSF.UserModel;
using System.Reflection;
using NPOI.XSSF.Model;
using NPOI.OpenXmlFormats.Spreadsheet;
using System.Text.Json;
using Dorravel.Workspace.App.ImportExport.Models;
using Dorravel.Workspace.App.ImportExport.Extensions;
using Dorravel.Workspace.Abstractions.Providers.Internationalization;
using Dorravel.Workspace.Abstractions.Providers.Authentication;
using Dorravel.Workspace.Abstractions.Providers.Database.Attributes;

namespace Dorravel.Workspace.App.ImportExport
{
    public class ImportExportApp : DorravelWorkspaceAppBase, Interfaces.IImportExportApp
    {
        private readonly IHttpContextAccessor _contextAccessor;
        private readonly IComponentContext _componentContext;

        public override string GetCode()
        {
            return "HWS_APP_IMPORT_EXPORT";
        }

        public override void Load()
        {
            Status = SuccessCodes.Get().DorravelWorkspace().COMPONENT_LOADED.GetAPIResult();
        }

        public override APIResult SaveConfiguration(Dictionary<string, object> configs)
        {
            return SuccessCodes.Get().Core().CONFIGURATION_SET_SUCCESSFULLY.GetAPIResult();
        }

        public override async Task<APIResult> Install(HWSInstallationPhase phase, IComponentContext componentContext, Dictionary<string, object> user)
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

        public override async Task<APIResult> UnInstall(HWSUnInstallationPhase phase, IComponentContext componentContext)
        {
            try
            {
                return SuccessCodes.Get().DorravelWorkspace().COMPONENT_UNINSTALLED.GetAPIResult();
            }
            catch (Exception e)
            {
                return ErrorCodes.Get().Generic().GENERIC.GetAPIResult("App call failed: " + e.Message);
            }
        }

        public ImportExportApp(IComponentContext componentContext, IHttpContextAccessor contextAccessor)
        {
            _componentContext = componentContext ?? throw new InvalidOperationException("ComponentContext must be provided via factory in ImportExportApp");
            _contextAccessor = contextAccessor;
        }

        /// <summary>
        /// Builds an .xlsx file for a collection. Row 0 holds the title, row 1 holds headers in the
        /// form "Name [Type] (Info)", and records start at row 2. Foreign keys are replaced by
        /// their lookup attribute. The file is returned base64-encoded in the result. With
        /// RecordsInculded false, only the title and header rows are produced, as a template.
        /// </summary>
        public async Task<APIResult> ExportExcel(object obj)
        {
            try
            {
                ExportExcelModel requestData = ActionHelper.DeserializeSingleValue<ExportExcelModel>(obj);
                string collection = requestData?.Collection ?? "";
                List<DatabaseQuerySearchItem> parameters = requestData?.Parameters ?? new List<DatabaseQuerySearchItem>();
                SelectSettings selectSettings = requestData?.SelectSettings ?? new SelectSettings();
                HttpContext httpContext = _contextAccessor.HttpContext;
                string locale = requestData?.Locale;
                bool recordsInculded = requestData?.RecordsInculded ?? false;
                if (string.IsNullOrWhiteSpace(collection))
                {
                    throw new ArgumentException($"Collection is not valid!");
                }

                DorravelWorkspaceComponentActionRequest collectionAttributesActionRequest = new DorravelWorkspaceComponentActionRequest()
                {
                    Action = Dorravel.Workspace.Abstractions.Core.Actions.Get().Provider().Database().GetCollectionAttributes,
                    Data = new GetCollectionAttributesModel()
                    {
                        Collection = collection
                    },
                };
                APIResult collectionAttributesResult = await _componentContext.RunAction(collectionAttributesActionRequest);
                if (!collectionAttributesResult.Success || collectionAttributesResult.Data == null)
                {
                    throw new InvalidOperationException(collectionAttributesResult.Message);
                }
                List<AttributeInfo> attributes = collectionAttributesResult.Data as List<AttributeInfo>;
                // Policy conditions from the request pipeline become equality filters, so the
                // export never returns records outside the caller's policy scope.
                if (httpContext != null && httpContext.Items["PolicyConditions"] is Dictionary<string, object> claimsDictionary && claimsDictionary?.Count > 0)
                {
                    foreach (var item in claimsDictionary)
                    {
                        parameters.Add(new DatabaseQuerySearchItem()
                        {
                            Name = item.Key,
                            Value = item.Value,
                            Condition = Dorravel.Workspace.Abstractions.Providers.Database.AttributeCondition.Equal,
                            CaseSensitive = false
                        });
                    }
                }

                List<Dictionary<string, object>> data = new List<Dictionary<string, object>>();
                if (recordsInculded)
                {
                    DorravelWorkspaceComponentActionRequest collectionRecordsActionRequest = new DorravelWorkspaceComponentActionRequest()
                    {
                        Action = Dorravel.Workspace.Abstractions.Core.Actions.Get().Provider().Database().GetRecords,
                        Data = new GetRecordsModel()
                        {
                            Collection = collection,
                            Parameters = parameters,
                            SelectSettings = selectSettings
                        },
                    };
                    APIResult collectionResult = await _componentContext.RunAction(collectionRecordsActionRequest);
                    data = collectionResult.Data as List<Dictionary<string, object>> ?? new List<Dictionary<string, object>>();
                }

                DorravelWorkspaceComponentActionRequest collectionInformationActionRequest = new DorravelWorkspaceComponentActionRequest()
                {
                    Action = Dorravel.Workspace.Abstractions.Core.Actions.Get().Provider().Database().GetRecords,
                    Data = new GetRecordsModel()
                    {
                        Collection = "HWS_PROVIDER_DATABASE_COLLECTION_INFORMATION"
                    },
                };
                APIResult collectionInformationResult = await _componentContext.RunAction(collectionInformationActionRequest);
                if (!collectionInformationResult.Success || collectionInformationResult.Data == null)
                {
                    throw new InvalidOperationException("Collection information not found");
                }

                List<Dictionary<string, object>> collectionInformation = collectionInformationResult.Data as List<Dictionary<string, object>>;
                // Lookup settings and data are loaded even for templates, because headers show the
                // lookup attribute's datatype.
                Dictionary<string, Dictionary<string, string>> lookupAttributesSettingsDictionary = GetLookupAttributesSettingsDictionary(attributes, collectionInformation);
                Dictionary<string, List<Dictionary<string, object>>> lookupCollectionData = await GetLookupCollectionData(attributes);
                Dictionary<string, List<AttributeInfo>> lookupCollectionAttributes = await GetLookupCollectionAttributes(attributes);

                List<Dictionary<string, object>> updatedData = new List<Dictionary<string, object>>();
                foreach (var item in data)
                {
                    Dictionary<string, object> keyValuePairs = new Dictionary<string, object>();
                    foreach (var kv in item)
                    {
                        // This lookup runs the same query for every field; it does not depend on
                        // kv. When the collection has no information row or no exclusion list,
                        // every field is copied unchanged and the lookup substitution below is
                        // skipped.
                        Dictionary<string, dynamic> attribute = collectionInformation.FirstOrDefault(x => x["Collection"].ToString() == collection);
                        if (attribute == null || !attribute.ContainsKey("ExcludeAttributesInGet"))
                        {
                            keyValuePairs[kv.Key] = kv.Value;
                            continue;
                        }

                        if (attribute["ExcludeAttributesInGet"] != null && attribute["ExcludeAttributesInGet"].Contains(kv.Key))
                        {
                            continue;
                        }

                        if (lookupAttributesSettingsDictionary.ContainsKey(kv.Key))
                        {
                            var lookupAttributesSetting = lookupAttributesSettingsDictionary[kv.Key];
                            var foreignCollection = lookupAttributesSetting["ForeignCollection"];
                            var foreignName = lookupAttributesSetting["ForeignName"];
                            var lookupAttribute = lookupAttributesSetting["LookupAttribute"];

                            if (lookupCollectionData.ContainsKey(foreignCollection) && lookupAttribute != null)
                            {
                                // Finds the foreign row whose key equals the stored value and
                                // writes its display attribute instead. When nothing matches, the
                                // raw key is kept.
                                var lookupData = lookupCollectionData[foreignCollection].FirstOrDefault(x =>
                                    x.ContainsKey(lookupAttribute) &&
                                    x[foreignName]?.ToString() == kv.Value?.ToString()
                                );

                                if (lookupData != null)
                                {
                                    keyValuePairs[kv.Key] = lookupData[lookupAttribute];
                                }
                                else
                                {
                                    keyValuePairs[kv.Key] = kv.Value;
                                }
                            }
                            else
                            {
                                keyValuePairs[kv.Key] = kv.Value;
                            }
                        }
                        else
                        {
                            keyValuePairs[kv.Key] = kv.Value;
                        }
                    }
                    updatedData.Add(keyValuePairs);
                }
                data = updatedData;

                XSSFWorkbook workBook = new XSSFWorkbook();
                string collectionLabel = await FetchCollectionLabel(collectionInformation.FirstOrDefault(x => x["Collection"]?.ToString() == collection), locale, collection);
                // NPOI rejects sheet names longer than 31 characters or containing characters such
                // as ':' '/' '?' '*', so a long or unusual label makes the export fail.
                XSSFSheet excelSheet = workBook.CreateSheet(collectionLabel) as XSSFSheet;
                IRow headerRow = excelSheet.CreateRow(0);
                headerRow.CreateCell(0).SetCellValue(collectionLabel);
                for (int i = 0; i < data.Count; i++)
                {
                    // Records start at row 2; row 1 is reserved for the headers that
                    // CreateTableColumns writes later.
                    excelSheet.CreateRow(i + 2);
                    for (int j = 0; j < attributes.Count; j++)
                    {
                        object value = null;
                        // A missing or null attribute name leaves the cell empty instead of
                        // throwing.
                        if (data[i]?.TryGetValue(attributes[j]?.Name, out value) != true)
                        {
                            value = null;
                        }
                        dynamic currentValue = SetCellValue(value, attributes[j].Datatype);
                        excelSheet.GetRow(i + 2).CreateCell(j).SetCellValue(currentValue);
                    }
                }

                XSSFTable xssfTable = excelSheet.CreateTable();
                if (xssfTable != null)
                {
                    // Get the CT_Table XML bean to define or modify table content
                    CT_Table ctTable = xssfTable.GetCTTable() ?? throw new InvalidOperationException("Failed to create table. CT_Table is null.");
                    CreateTableColumns(excelSheet, ctTable, attributes, lookupAttributesSettingsDictionary, lookupCollectionAttributes);

                    // Set the reference for the table cells, from the header row to the last data row
                    int lastRow = data.Count > 0 ? (data.Count + 1) : 2; // Include header row
                    int lastColumn = attributes.Count;
                    CellReference topLeft = new CellReference(1, 0);
                    // An attribute list of length zero would give column -1 here, which
                    // CellReference rejects.
                    CellReference bottomRight = new CellReference(lastRow, lastColumn - 1);
                    AreaReference cellRef = new AreaReference(topLeft, bottomRight);
                    ctTable.@ref = cellRef.FormatAsString();
                    // Table id and names
                    ctTable.id = 1;
                    // Table names must be unique in the workbook and cannot contain spaces. A
                    // label with spaces therefore yields a file that Excel repairs when it opens
                    // it.
                    ctTable.name = collectionLabel;
                    ctTable.displayName = collectionLabel;
                    ctTable.tableStyleInfo = new CT_TableStyleInfo
                    {
                        name = "TableStyleMedium2", // Set the table style
                        showRowStripes = true,      // Show the striped pattern of the table
                    };
                    ctTable.autoFilter = new CT_AutoFilter
                    {
                        @ref = cellRef.FormatAsString()
                    };

                    ICellStyle headerStyle = workBook.CreateCellStyle();
                    IFont font = workBook.CreateFont();
                    // White text is for the dark header band of TableStyleMedium2; without that
                    // style, headers would be unreadable.
                    font.Color = IndexedColors.White.Index;
                    headerStyle.SetFont(font);
                    headerStyle.WrapText = true;

                    IRow firstRow = excelSheet.GetRow(1);
                    if (firstRow != null)
                    {
                        for (int i = 0; i < lastColumn; i++)
                        {
                            ICell currentCell = firstRow.GetCell(i);
                            if (currentCell != null)
                            {
                                currentCell.CellStyle = headerStyle;
                            }
                        }
                    }

                    // Adjust column widths based on content
                    for (int col = 0; col < lastColumn; col++)
                    {
                        int maxLength = 0;
                        // Scans rows 1 to lastRow, the same range as the table, so the title cell
                        // in row 0 does not widen column A.
                        for (int row = 0; row < lastRow; row++)
                        {
                            ICell cell = excelSheet.GetRow(row + 1)?.GetCell(col);
                            if (cell != null && !string.IsNullOrEmpty(cell.ToString()))
                            {
                                int cellLength = cell.ToString().Length;
                                if (cellLength > maxLength)
                                    maxLength = cellLength;
                            }
                        }
                        // Set column width (approximately 256 units per character)
                        const int maxColumnWidth = 255 * 256;
                        int calculatedWidth = (maxLength + 2) * 256; // Add padding
                        int cappedWidth = Math.Min(maxColumnWidth, calculatedWidth);
                        excelSheet.SetColumnWidth(col, cappedWidth);
                    }

                    using (var stream = new MemoryStream())
                    {
                        // The second argument leaves the stream open so it can still be read after
                        // the workbook is written.
                        workBook.Write(stream, true);
                        stream.Position = 0;

                        byte[] fileBytes = stream.ToArray();
                        string base64File = Convert.ToBase64String(fileBytes);

                        // Timestamps use UTC so that file names sort in order regardless of server
                        // zone.
                        string fileName = recordsInculded ? $"{collection}_{DateTime.UtcNow:yyyyMMddHHmmss}.xlsx" : $"Template_{collection}_{DateTime.UtcNow:yyyyMMddHHmmss}.xlsx";
                        return new APIResult
                        {
                            Success = true,
                            SuccessCode = "DATA_GENERATED_SUCCESSFULLY",
                            Data = new { fileName = fileName, mimeType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", fileData = base64File },
                            Message = "DATA_GENERATED_SUCCESSFULLY",
                        };
                    }
                }
                else
                {
                    throw new InvalidOperationException("Failed to create table.");
                }
            }
            catch (ArgumentException e)
            {
                return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(e.Message);
            }
            catch (InvalidOperationException e)
            {
                return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(e.Message);
            }
            catch (Exception e)
            {
                return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(e.Message);
            }
        }

        /// <summary>
        /// Resolves the sheet and table title. Order: collection name, then the stored label, then
        /// the translation for the user's locale when the collection has an I18n key. Any failure
        /// along the chain, including an unparsable Guid, returns the plain collection name, so the
        /// title lookup never fails the export.
        /// </summary>
        private async Task<string> FetchCollectionLabel(Dictionary<string, dynamic> collectionInformation, string locale, string collection)
        {
            try
            {
                var collectionLabel = collection;
                if (collectionInformation != null)
                {
                    collectionLabel = collectionInformation["Label"]?.ToString() ?? collection;
                    string i18n = collectionInformation["I18n"]?.ToString();

                    if (!string.IsNullOrWhiteSpace(i18n))
                    {
                        DorravelWorkspaceComponentActionRequest getUserLocaleActionRequest = new DorravelWorkspaceComponentActionRequest()
                        {
                            Action = Actions.Get().Provider().Internationalization().GetUserLocale,
                            Data = new GetUserLocaleModel
                            {
                                Locale = locale
                            },
                        };
                        APIResult userLocaleResult = await _componentContext.RunAction(getUserLocaleActionRequest);
                        if (userLocaleResult != null && userLocaleResult.Success && userLocaleResult.Data != null)
                        {
                            Dictionary<string, dynamic> userLocaleDictionary = userLocaleResult.Data as Dictionary<string, dynamic>;
                            if (userLocaleDictionary != null && userLocaleDictionary.Count > 0 && userLocaleDictionary.ContainsKey("Id") && userLocaleDictionary["Id"] != null)
                            {
                                Guid localeId = Guid.Parse(userLocaleDictionary["Id"]?.ToString());
                                DorravelWorkspaceComponentActionRequest i18nActionRequest = new DorravelWorkspaceComponentActionRequest()
                                {
                                    Action = Actions.Get().Provider().Database().GetRecords,
                                    Data = new GetRecordsModel()
                                    {
                                        Collection = "HWS_PLUGIN_INTTERNATIONALIZTION_I18N_I18N"
                                    },
                                };
                                APIResult i18nResult = await _componentContext.RunAction(i18nActionRequest);
                                if (i18nResult != null && i18nResult.Success && i18nResult.Data != null)
                                {
                                    List<Dictionary<string, dynamic>> i18nData = i18nResult.Data as List<Dictionary<string, dynamic>>;
                                    // x["Label"] is dynamic, so == compares at runtime. When the
                                    // stored label is a string this is a value comparison.
                                    if (i18n != null && i18nData != null && i18nData.Count > 0 && i18nData.Any(x => x.ContainsKey("Label") && x["Label"] == i18n))
                                    {
                                        Dictionary<string, dynamic> i18nDictionary = i18nData.FirstOrDefault(x => x.ContainsKey("Label") && x["Label"] == i18n);
                                        if (i18nDictionary != null && i18nDictionary.ContainsKey("Id"))
                                        {
                                            Guid i18nId = Guid.Parse(i18nDictionary["Id"]?.ToString());
                                            DorravelWorkspaceComponentActionRequest translationsActionRequest = new DorravelWorkspaceComponentActionRequest()
                                            {
                                                Action = Actions.Get().Provider().Database().GetRecords,
                                                Data = new GetRecordsModel()
                                                {
                                                    Collection = "HWS_PLUGIN_INTTERNATIONALIZTION_I18N_TRANSLATIONS"
                                                },
                                            };
                                            APIResult translationsResult = await _componentContext.RunAction(translationsActionRequest);
                                            if (translationsResult != null && translationsResult.Success && translationsResult.Data != null)
                                            {
                                                List<Dictionary<string, dynamic>> translations = translationsResult.Data as List<Dictionary<string, dynamic>>;
                                                // The I18n and Locale values are compared as dynamic
                                                // against Guids. A match needs the stored values to
                                                // be Guids or to have types that compare equal to
                                                // Guid at runtime.
                                                if (translations != null && translations.Any(x => x.ContainsKey("I18n") && x.ContainsKey("Locale") && x["I18n"] == i18nId && x["Locale"] == localeId))
                                                {
                                                    Dictionary<string, dynamic> translationsDictionary = translations.FirstOrDefault(x => x.ContainsKey("I18n") && x.ContainsKey("Locale") && x["I18n"] == i18nId && x["Locale"] == localeId);
                                                    string translation = translationsDictionary?["Translation"];
                                                    if (!string.IsNullOrWhiteSpace(translation))
                                                    {
                                                        collectionLabel = translation;
                                                    }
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
        /// Writes row 1 of the sheet and the table column list together, using the same text for
        /// both. The table column names must equal the header cell values, or Excel reports the
        /// table as corrupt.
        /// </summary>
        private static void CreateTableColumns(ISheet excelSheet, CT_Table ctTable, List<AttributeInfo> attributes, Dictionary<string, Dictionary<string, string>> lookupAttributesSettingsDictionary, Dictionary<string, List<AttributeInfo>> lookupCollectionAttributes)
        {
            IRow row = excelSheet.CreateRow(1);
            // Define columns
            ctTable.tableColumns = new CT_TableColumns();
            if (ctTable.tableColumns.tableColumn == null)
            {
                ctTable.tableColumns.tableColumn = new List<CT_TableColumn>();
            }
            for (int i = 0; i < attributes.Count; i++)
            {
                var Name = attributes[i].Name;
                // Header text is "Name [Datatype] (Info)". The import step reduces it back to the
                // name through ParseImportColumnName, so the name must stay first.
                var Datatype = GetDatatype(attributes[i], lookupAttributesSettingsDictionary, lookupCollectionAttributes);
                var ColumnInfo = GetColumnInfo(attributes[i], lookupAttributesSettingsDictionary);
                var value = "";
                if (!string.IsNullOrWhiteSpace(Name))
                {
                    value = Name;
                }
                if (!string.IsNullOrWhiteSpace(Datatype))
                {
                    value += " [" + Datatype + "]";
                }
                if (!string.IsNullOrWhiteSpace(ColumnInfo))
                {
                    value += " (" + ColumnInfo + ")";
                }
                // A blank attribute name with no datatype or info gives an empty header cell.
                row.CreateCell(i).SetCellValue(value);
                ctTable.tableColumns.tableColumn.Add(new CT_TableColumn
                {
                    id = (uint)(i + 1),
                    name = value
                });
            }
        }

        /// <summary>
        /// Header datatype label. For a foreign key with a lookup setting, the datatype of the
        /// foreign lookup attribute is shown, because export writes that attribute instead of the
        /// key. A foreign key with no lookup setting gets an empty label.
        /// </summary>
        private static string GetDatatype(AttributeInfo attribute, Dictionary<string, Dictionary<string, string>> lookupAttributesSettingsDictionary, Dictionary<string, List<AttributeInfo>> lookupCollectionAttributes)
        {
            string Datatype = string.Empty;
            if (attribute.IsForeignKey)
            {
                if (lookupAttributesSettingsDictionary.ContainsKey(attribute.Name))
                {
                    // Every setting built by GetLookupAttributesSettingsDictionary has a non-empty
                    // "LookupAttribute", so the else branch is reached only for blank stored
                    // values.
                    string lookupAttribute = lookupAttributesSettingsDictionary[attribute.Name]?["LookupAttribute"] ?? null;
                    if (!string.IsNullOrWhiteSpace(lookupAttribute))
                    {
                        if (lookupCollectionAttributes.ContainsKey(attribute.ForeignCollection))
                        {
                            List<AttributeInfo> foreignAttributes = lookupCollectionAttributes[attribute.ForeignCollection] ?? new List<AttributeInfo>();
                            if (foreignAttributes.Count > 0)
                            {
                                AttributeInfo foreignAttribute = foreignAttributes.FirstOrDefault(x => x.Name == lookupAttribute);
                                if (foreignAttribute != null)
                                {
                                    Datatype = GetEnumDescription(foreignAttribute.Datatype);
                                }
                            }
                        }
                    }
                    else
                    {
                        Datatype = GetEnumDescription(attribute.Datatype);
                    }
                }
            }
            else
            {
                Datatype = GetEnumDescription(attribute.Datatype);
            }
            return Datatype;
        }

        /// <summary>
        /// Builds the "(...)" hint shown in the header. "Id" is always marked identity and unique,
        /// whatever its flags say. Example: "Required, Foreign Attribute: Orders-&gt;Number".
        /// </summary>
        private static string GetColumnInfo(AttributeInfo attribute, Dictionary<string, Dictionary<string, string>> lookupAttributesSettingsDictionary)
        {
            string ColumnInfo = string.Empty;
            if (attribute.Name == "Id")
            {
                ColumnInfo = "Identity, Unique";
            }
            else
            {
                if (attribute.IsRequired)
                {
                    ColumnInfo += "Required";
                }
                if (attribute.IsUnique)
                {
                    if (!string.IsNullOrEmpty(ColumnInfo)) ColumnInfo += ", ";
                    ColumnInfo += "Unique";
                }
                if (attribute.IsForeignKey)
                {
                    var lookupAttribute = lookupAttributesSettingsDictionary.ContainsKey(attribute.Name) ? lookupAttributesSettingsDictionary[attribute.Name]?["LookupAttribute"] : null;
                    if (!string.IsNullOrEmpty(ColumnInfo)) ColumnInfo += ", ";
                    ColumnInfo += "Foreign Attribute: " + attribute.ForeignCollection + "->" + (lookupAttribute ?? attribute.ForeignName);
                }
            }
            return ColumnInfo;
        }

        /// <summary>
        /// Returns the [Description] text of an enum member, or its name when it has none. For a
        /// value that is not a defined member, GetField returns null and GetCustomAttribute throws.
        /// </summary>
        private static string GetEnumDescription(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute == null ? value.ToString() : attribute.Description;
        }

        /// <summary>
        /// Produces the cell text for a value. Arrays become "[a,b,c]" so that import can read them
        /// back as JSON, and null becomes an empty string. Image data is accepted as uint[] or
        /// byte[]; any other value for an Image gives an empty cell.
        /// </summary>
        private static object SetCellValue(object value, AttributeDataType dataType)
        {
            if(dataType == AttributeDataType.Image) {
                if (value is uint[]) 
                {
                    var stringValue = value != null ? "[" + string.Join(",", (value as uint[])) + "]" : "";
                    return stringValue;
                }
                else if (value is byte[])
                {
                    var stringValue = value != null ? "[" + string.Join(",", (value as byte[]).Select(b => b.ToString())) + "]" : "";
                    return stringValue;
                }
                else
                {
                    return "";
                }
            }
            else if (dataType == AttributeDataType.IntegerArray)
            {
                // When the value is not really an int[], the "as" cast gives null and string.Join
                // throws ArgumentNullException; the ExportExcel catch then turns that into a
                // generic error.
                var integerArrayValue = value != null ? "[" + string.Join(",", (value as int[])) + "]" : "";
                return integerArrayValue;
            }
            else if(dataType == AttributeDataType.BooleanArray)
            {
                // bool.ToString gives "True"/"False". These are not JSON literals, so the import
                // parser's JsonSerializer needs lowercase "true"/"false" in the cell.
                var booleanArrayValue = value != null ? "[" + string.Join(",", (value as bool[])) + "]" : "";
                return booleanArrayValue;
            }
            else if(dataType == AttributeDataType.StringArray)
            {
                // String elements are written without quotes, and there is no StringArray branch
                // in ParseData, so imported values of this type stay as the raw cell text.
                var stringArrayValue = value != null ? "[" + string.Join(",", (value as string[])) + "]" : "";
                return stringArrayValue;
            }
            else { 
                return value != null ? value.ToString() : "";
            }
        }

        /// <summary>
        /// Reads the first sheet of an .xls or .xlsx upload. It finds and checks the header row,
        /// converts each data row to typed values, resolves lookup text back to foreign keys, and
        /// then saves. Rows with an Id are updated when that record exists in the caller's policy
        /// scope and inserted otherwise. Rows without an Id are inserted in one batch. The first
        /// failing save stops the import; earlier writes stay in place.
        /// </summary>
        public async Task<APIResult> ImportExcel(object obj, IFormFile file = null, List<IFormFile> formFiles = null)
        {
            ImportExcelModel requestData = ActionHelper.DeserializeSingleValue<ImportExcelModel>(obj);
            string collection = requestData?.Collection ?? string.Empty;
            HttpContext httpContext = _contextAccessor.HttpContext;
            var includeDefaultAttributes = requestData?.IncludeDefaultAttributes ?? false;
            try
            {
                if (string.IsNullOrWhiteSpace(collection))
                {
                    return ErrorCodes.Get().ImportExportApp().COLLECTION_NOT_VALID.GetAPIResult();
                }

                if (file == null)
                {
                    return ErrorCodes.Get().ImportExportApp().FILE_NOT_VALID.GetAPIResult();
                }

                // Without a user id result, Guid.Empty is passed as the acting user.
                var userId = Guid.Empty;
                var getUserIdRequest = new DorravelWorkspaceComponentActionRequest
                {
                    Action = Actions.Get().Provider().Authentication().GetUserId,
                    Data = new GetUserIdModel { User = httpContext.User },
                };

                var userIdResult = await _componentContext.RunAction(getUserIdRequest);
                if (userIdResult.Success && userIdResult.Data != null)
                {
                    userId = (Guid)userIdResult.Data;
                }

                DorravelWorkspaceComponentActionRequest collectionInformationActionRequest = new DorravelWorkspaceComponentActionRequest()
                {
                    Action = Dorravel.Workspace.Abstractions.Core.Actions.Get().Provider().Database().GetRecords,
                    Data = new GetRecordsModel()
                    {
                        Collection = "HWS_PROVIDER_DATABASE_COLLECTION_INFORMATION"
                    },
                };
                APIResult collectionInformationResult = await _componentContext.RunAction(collectionInformationActionRequest);
                if (!collectionInformationResult.Success || collectionInformationResult.Data == null)
                {
                    return collectionInformationResult;
                }
                List<Dictionary<string, object>> collectionInformation = collectionInformationResult.Data as List<Dictionary<string, object>>;

                #region " Collection Attributes "
                DorravelWorkspaceComponentActionRequest collectionAttributesActionRequest = new DorravelWorkspaceComponentActionRequest()
                {
                    Action = Dorravel.Workspace.Abstractions.Core.Actions.Get().Provider().Database().GetCollectionAttributes,
                    Data = new GetCollectionAttributesModel()
                    {
                        Collection = collection
                    },
                };
                APIResult collectionAttributesResult = await _componentContext.RunAction(collectionAttributesActionRequest);
                if (!collectionAttributesResult.Success || collectionAttributesResult.Data == null)
                {
                    return collectionAttributesResult;
                }
                List<AttributeInfo> collectionAttributes = collectionAttributesResult.Data as List<AttributeInfo>;

                Dictionary<string, Dictionary<string, string>> lookupAttributesSettingsDictionary = GetLookupAttributesSettingsDictionary(collectionAttributes, collectionInformation);
                Dictionary<string, List<Dictionary<string, object>>> lookupCollectionData = await GetLookupCollectionData(collectionAttributes);
                #endregion

                // Checked only after the metadata calls, so an empty file still costs those
                // requests.
                if (file == null || file.Length == 0)
                {
                    return ErrorCodes.Get().ImportExportApp().NO_FILE_PROVIDED.GetAPIResult();
                }

                string sFileExtension = Path.GetExtension(file.FileName).ToLower();
                if (sFileExtension != ".xls" && sFileExtension != ".xlsx")
                {
                    return ErrorCodes.Get().ImportExportApp().FILE_FORMAT_NOT_SUPPORTED.GetAPIResult("Invalid file format. Please upload an Excel file (.xls or .xlsx).");
                }

                using (var ms = new MemoryStream())
                {
                    // The upload is copied to memory because NPOI needs a stream it can read
                    // completely, and the request stream may not support seeking.
                    file.CopyTo(ms);
                    ms.Position = 0;

                    ISheet sheet;
                    try
                    {
                        if (sFileExtension == ".xls")
                        {
                            HSSFWorkbook hssfwb = new HSSFWorkbook(ms);
                            sheet = hssfwb.GetSheetAt(0);
                        }
                        else
                        {
                            XSSFWorkbook xssfwb = new XSSFWorkbook(ms);
                            sheet = xssfwb.GetSheetAt(0);
                        }
                    }
                    catch (Exception ex)
                    {
                        return ErrorCodes.Get().ImportExportApp().FILE_READ_ERROR.GetAPIResult(ex.Message);
                    }

                    if (sheet == null || sheet.PhysicalNumberOfRows == 0)
                    {
                        return ErrorCodes.Get().ImportExportApp().FILE_EMPTY.GetAPIResult();
                    }

                    List<Dictionary<string, object>> data = new List<Dictionary<string, object>>();
                    if ((collectionAttributes?.Count ?? 0) == 0)
                    {
                        return ErrorCodes.Get().ImportExportApp().COLLECTION_ATTRIBUTES_NOT_FOUND.GetAPIResult();
                    }

                    #region " Discover exported headers "
                    if (!TryGetImportHeaders(sheet, collectionAttributes, out int headerRowIndex, out List<string> headers, out List<string> invalidHeaders))
                    {
                        if (invalidHeaders.Count > 0)
                        {
                            return ErrorCodes.Get().ImportExportApp().INVALID_HEADER.GetAPIResult(string.Join(", ", invalidHeaders) ?? "");
                        }

                        return ErrorCodes.Get().ImportExportApp().NO_COLUMN_HEADER_FOUND.GetAPIResult($"Use the downloaded import template. Row 1 is the collection title, row 2 contains column headers, and data starts on row 3.");
                    }

                    // Required columns must be present by header; empty cells in those columns are
                    // not rejected here and are left to the database provider.
                    List<string> requiredAttributes = collectionAttributes.Where(attr => attr.IsRequired).Select(attr => attr.Name).ToList();
                    List<string> mappedHeaders = headers.Where(h => !string.IsNullOrEmpty(h)).Select(h => h).ToList();
                    List<string> missingRequiredAttributes = requiredAttributes
                        .Where(required => !mappedHeaders.Any(h => string.Equals(h, required, StringComparison.OrdinalIgnoreCase)))
                        .ToList();

                    if (missingRequiredAttributes.Count > 0)
                    {
                        return ErrorCodes.Get().ImportExportApp().REQUIRED_ATTRIBUTE_MISSING.GetAPIResult(string.Join(", ", missingRequiredAttributes) ?? "");
                    }
                    #endregion

                    // Data rows start right after the detected header row, whether that is row 0,
                    // 1 or 2.
                    for (int i = headerRowIndex + 1; i <= sheet.LastRowNum; i++)
                    {
                        IRow row = sheet.GetRow(i);
                        if (row == null)
                        {
                            continue;
                        }
                        List<ICell> cells = row.Cells;
                        // Rows whose physical cells are all blank are skipped, so formatted but
                        // empty table rows from the export template import nothing.
                        if (cells.All(d => d == null || d.CellType == NPOI.SS.UserModel.CellType.Blank))
                        {
                            continue;
                        }

                        Dictionary<string, object> curRecord = new Dictionary<string, object>();
                        for (int colNumber = 0; colNumber < headers.Count; colNumber++)
                        {
                            var headerName = headers[colNumber];
                            if (string.IsNullOrEmpty(headerName))
                            {
                                continue;
                            }

                            var cell = row.GetCell(colNumber, MissingCellPolicy.CREATE_NULL_AS_BLANK);
                            // Whitespace-only cells become null, so ParseData skips them and the
                            // stored value is null, not an empty string.
                            var cellValue = cell == null || string.IsNullOrWhiteSpace(cell.ToString()) ? null : cell.ToString();
                            curRecord[headerName] = cellValue;
                        }

                        var defaultAttributeNames = GetDefaultAttributeNames();
                        if (!includeDefaultAttributes)
                        {
                            // Unless default attributes are explicitly included, their columns are
                            // removed, so audit fields in an exported file cannot overwrite server
                            // values.
                            curRecord = curRecord
                                .Where(kv => !defaultAttributeNames.Contains(kv.Key))
                                .ToDictionary(kv => kv.Key, kv => kv.Value);
                        }

                        foreach (var attribute in collectionAttributes)
                        {
                            string key = attribute.Name.ToString();
                            // Included default attributes bypass lookup resolution and type
                            // parsing; PrepareDefaultAttributes handles them later.
                            if (includeDefaultAttributes && defaultAttributeNames.Contains(key))
                            {
                                continue;
                            }
                            if (!curRecord.ContainsKey(key))
                            {
                                continue;
                            }

                            #region " Check Foreign Key "
                            if (attribute.IsForeignKey && !string.IsNullOrWhiteSpace(attribute.ForeignCollection))
                            {
                                string foreignCollection = attribute.ForeignCollection;
                                string foreignName = attribute.ForeignName ?? "Id";
                                string lookupAttribute;
                                if (lookupAttributesSettingsDictionary.TryGetValue(attribute.Name, out var lookupSettings) &&
                                    lookupSettings.TryGetValue("LookupAttribute", out var configuredLookupAttribute) &&
                                    !string.IsNullOrWhiteSpace(configuredLookupAttribute))
                                {
                                    lookupAttribute = configuredLookupAttribute;
                                }
                                else
                                {
                                    lookupAttribute = foreignName;
                                }

                                // An empty foreign-key cell removes the key from the record, so an
                                // update leaves the existing reference unchanged rather than
                                // clearing it.
                                if (curRecord[key] == null || string.IsNullOrWhiteSpace(curRecord[key]?.ToString()))
                                {
                                    curRecord.Remove(key);
                                    continue;
                                }

                                if (lookupCollectionData.ContainsKey(foreignCollection))
                                {
                                    // Matching against the display attribute is case-insensitive
                                    // and takes the first hit; duplicate display values in the
                                    // foreign collection resolve to whichever row comes first.
                                    // When nothing matches, the cell text is kept and goes to
                                    // ParseData as is, which throws for a Guid column with
                                    // non-Guid text.
                                    Dictionary<string, object> lookupData = lookupCollectionData[foreignCollection].FirstOrDefault(x => 
                                        x.ContainsKey(lookupAttribute) &&
                                        string.Equals(x[lookupAttribute]?.ToString(), curRecord[key]?.ToString(), StringComparison.OrdinalIgnoreCase)
                                    );
                                    if (lookupData != null && TryGetLookupValue(lookupData, foreignName, lookupAttribute, out object resolvedValue))
                                    {
                                        curRecord[attribute.Name] = resolvedValue;
                                    }
                                }
                            }
                            #endregion

                            ParseData(curRecord, key, attribute);
                        }
                        data.Add(curRecord);
                    }

                    var recordsToUpdate = new List<Dictionary<string, object>>();
                    var recordsToInsert = new List<Dictionary<string, object>>();
                    foreach (var record in data)
                    {
                        // A row counts as an update only when Id holds non-blank text. A blank Id
                        // was already made null during cell reading.
                        if (record.ContainsKey("Id") && record["Id"] != null && !string.IsNullOrWhiteSpace(record["Id"].ToString()))
                        {
                            recordsToUpdate.Add(record);
                        }
                        else
                        {
                            PrepareDefaultAttributes(record, userId, true, includeDefaultAttributes);
                            recordsToInsert.Add(record);
                        }
                    }

                    if (recordsToUpdate.Any())
                    {
                        List<DatabaseQuerySearchItem> parameters = new List<DatabaseQuerySearchItem>();
                        // The existing-record fetch carries the same policy filters as export, so
                        // an Id outside the caller's scope is not found and the row is inserted
                        // instead.
                        if (httpContext != null && httpContext.Items["PolicyConditions"] is Dictionary<string, object> claimsDictionary && claimsDictionary?.Count > 0)
                        {
                            foreach (var item in claimsDictionary)
                            {
                                parameters.Add(new DatabaseQuerySearchItem()
                                {
                                    Name = item.Key,
                                    Value = item.Value,
                                    Condition = Dorravel.Workspace.Abstractions.Providers.Database.AttributeCondition.Equal,
                                    CaseSensitive = false
                                });
                            }
                        }

                        DorravelWorkspaceComponentActionRequest collectionRecordsActionRequest = new DorravelWorkspaceComponentActionRequest()
                        {
                            Action = Dorravel.Workspace.Abstractions.Core.Actions.Get().Provider().Database().GetRecords,
                            Data = new GetRecordsModel()
                            {
                                Collection = collection,
                                Parameters = parameters
                            },
                        };
                        APIResult collectionResult = await _componentContext.RunAction(collectionRecordsActionRequest);
                        var allRecords = collectionResult.Data as List<Dictionary<string, object>> ?? new List<Dictionary<string, object>>();

                        foreach (var record in recordsToUpdate)
                        {
                            // ParseData has already turned the Id into a Guid when Id is a
                            // UniqueIdentifier attribute; otherwise Guid.Parse here throws for
                            // non-Guid text and fails the import.
                            Guid? recordId = Guid.Parse(record["Id"]?.ToString());

                            // Every stored record must have a parsable Id, or this comparison
                            // throws.
                            var existingRecord = allRecords.FirstOrDefault(r => r.ContainsKey("Id") && Guid.Parse(r["Id"]?.ToString()) == recordId);
                            if (existingRecord != null)
                            {
                                PrepareDefaultAttributes(record, userId, false, includeDefaultAttributes);
                                DorravelWorkspaceComponentActionRequest actionRequest = new DorravelWorkspaceComponentActionRequest()
                                {
                                    Action = Dorravel.Workspace.Abstractions.Core.Actions.Get().Provider().Database().UpdateRecordById,
                                    Data = new UpdateRecordByIdModel()
                                    {
                                        Collection = collection,
                                        Id = recordId ?? Guid.Empty,
                                        Data = record
                                    }
                                };
                                APIResult updateRecordResult = await _componentContext.RunAction(actionRequest);
                                if (!updateRecordResult.Success)
                                {
                                    return ErrorCodes.Get().ImportExportApp().CANNOT_UPDATE_RECORDS_WITH_ID.GetAPIResult(recordId.ToString() + (string.IsNullOrWhiteSpace(updateRecordResult.Message) ? "" : ", " + updateRecordResult.Message) + (!string.IsNullOrWhiteSpace(updateRecordResult.AdditionalErrorInformation) ? ": " + updateRecordResult.AdditionalErrorInformation : ""));
                                }
                            }
                            else
                            {
                                PrepareDefaultAttributes(record, userId, true, includeDefaultAttributes);
                                DorravelWorkspaceComponentActionRequest insertRecordActionRequest = new DorravelWorkspaceComponentActionRequest()
                                {
                                    Action = Dorravel.Workspace.Abstractions.Core.Actions.Get().Provider().Database().InsertRecord,
                                    Data = new InsertRecordModel()
                                    {
                                        Collection = collection,
                                        Data = record,
                                        UserId = userId
                                    }
                                };
                                APIResult insertRecordResult = await _componentContext.RunAction(insertRecordActionRequest);
                                if (!insertRecordResult.Success)
                                {
                                    return insertRecordResult;
                                }
                            }
                        }
                    }

                    if (recordsToInsert.Any())
                    {
                        DorravelWorkspaceComponentActionRequest insertRecordsActionRequest = new DorravelWorkspaceComponentActionRequest()
                        {
                            Action = Dorravel.Workspace.Abstractions.Core.Actions.Get().Provider().Database().InsertMultipleRecords,
                            Data = new InsertMutipleRecordsModel()
                            {
                                Collection = collection,
                                Data = recordsToInsert,
                                UserId = userId
                            }
                        };
                        APIResult insertRecordsResult = await _componentContext.RunAction(insertRecordsActionRequest);
                        if (!insertRecordsResult.Success)
                        {
                            return insertRecordsResult;
                        }
                    }

                    return SuccessCodes.Get().ImportExportApp().RECORDS_IMPORTED_SUCCESSFULLY.GetAPIResult();
                }
            }

            catch (DorravelWorkspaceException e)
            {
                return e.GetAPIResult();
            }
            catch (Exception e)
            {
                return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(e.Message);
            }
        }

        /// <summary>
        /// Scans at most the first three rows of the sheet and picks the one matching the most
        /// attribute names as the header row. The exported layout puts the title in row 0 and
        /// headers in row 1, and the scan also accepts sheets whose headers start at row 0. It
        /// returns false when no row matches, or when the best row also carries unknown headers; in
        /// that case invalidHeaders holds those names for the error message.
        /// </summary>
        private static bool TryGetImportHeaders(
            ISheet sheet,
            List<AttributeInfo> collectionAttributes,
            out int headerRowIndex,
            out List<string> headers,
            out List<string> invalidHeaders)
        {
            headerRowIndex = -1;
            headers = new List<string>();
            invalidHeaders = new List<string>();

            // GroupBy makes the map tolerate attributes whose names differ only by case; the first
            // spelling wins and later ones are not added twice.
            var validAttributeNames = collectionAttributes
                .GroupBy(attr => attr.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First().Name, StringComparer.OrdinalIgnoreCase);

            var bestHeaderRowIndex = -1;
            var bestHeaders = new List<string>();
            var bestMatchCount = 0;
            var firstRowToScan = sheet.FirstRowNum;
            // Math.Min keeps the scan inside the sheet when it has fewer than three rows.
            var lastRowToScan = Math.Min(sheet.FirstRowNum + 2, sheet.LastRowNum);

            for (int rowIndex = firstRowToScan; rowIndex <= lastRowToScan; rowIndex++)
            {
                var row = sheet.GetRow(rowIndex);
                if (row == null)
                {
                    continue;
                }

                if (!TryParseHeaderRow(row, validAttributeNames, out var rowHeaders, out var rowInvalidHeaders, out var matchCount))
                {
                    continue;
                }

                // Only a strictly higher count replaces the best row, so on a tie the earlier row
                // wins. invalidHeaders always follows the chosen row, not the last row scanned.
                if (matchCount > bestMatchCount)
                {
                    bestMatchCount = matchCount;
                    bestHeaderRowIndex = rowIndex;
                    bestHeaders = rowHeaders;
                    invalidHeaders = rowInvalidHeaders;
                }
            }

            if (bestHeaderRowIndex < 0 || bestMatchCount == 0)
            {
                return false;
            }

            if (invalidHeaders.Count > 0)
            {
                return false;
            }

            headerRowIndex = bestHeaderRowIndex;
            headers = bestHeaders;
            return true;
        }

        /// <summary>
        /// Turns one row into a list of attribute names indexed by column, with null for blank or
        /// unknown columns, so a column index in a data row maps straight to its attribute. The row
        /// is rejected as a header row when a cell cannot be parsed or a name appears twice
        /// (case-insensitive), and also when no column matches.
        /// </summary>
        private static bool TryParseHeaderRow(
            IRow row,
            Dictionary<string, string> validAttributeNames,
            out List<string> headers,
            out List<string> invalidHeaders,
            out int matchCount)
        {
            headers = new List<string>();
            invalidHeaders = new List<string>();
            matchCount = 0;

            var seenHeaders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var lastColumnWithHeader = -1;
            // LastCellNum is one past the last cell index, or -1 for an empty row, so an empty row
            // runs no iterations.
            for (int col = 0; col < row.LastCellNum; col++)
            {
                var cell = row.GetCell(col, MissingCellPolicy.CREATE_NULL_AS_BLANK);
                var cellValue = cell?.ToString()?.Trim();

                if (string.IsNullOrWhiteSpace(cellValue))
                {
                    // A null placeholder keeps later column positions aligned with the cell
                    // indexes.
                    headers.Add(null);
                    continue;
                }

                lastColumnWithHeader = col;
                var headerColumnName = ParseImportColumnName(cellValue, validAttributeNames.Keys);
                if (string.IsNullOrWhiteSpace(headerColumnName))
                {
                    return false;
                }

                // HashSet.Add returns false on a repeat, and a duplicate rejects the whole row
                // rather than letting two columns write to the same key.
                if (!seenHeaders.Add(headerColumnName))
                {
                    return false;
                }

                if (validAttributeNames.TryGetValue(headerColumnName, out string validName))
                {
                    // The collection's own spelling is stored, so keys in each record match
                    // AttributeInfo.Name even when the sheet uses a different case.
                    headers.Add(validName);
                    matchCount++;
                }
                else
                {
                    invalidHeaders.Add(headerColumnName);
                    headers.Add(null);
                }
            }

            if (lastColumnWithHeader < 0)
            {
                return false;
            }

            // Trailing blank columns are dropped, so the data loop covers only columns up to the
            // last real header.
            headers = headers.Take(lastColumnWithHeader + 1).ToList();
            return headers.Any(header => !string.IsNullOrEmpty(header));
        }

        /// <summary>
        /// Reduces a header cell to an attribute name. Whitespace runs collapse to one space, then
        /// an exact case-insensitive match is tried, then the longest name that prefixes the text
        /// and is followed by a space or '['. Example: "Name [Text] (Required)" gives "Name". If
        /// neither matches, the first word is returned so the caller can report it as an invalid
        /// header.
        /// </summary>
        private static string ParseImportColumnName(string cellValue, IEnumerable<string> validAttributeNames)
        {
            var normalizedValue = string.Join(" ", cellValue.Split(default(char[]), StringSplitOptions.RemoveEmptyEntries));
            if (string.IsNullOrWhiteSpace(normalizedValue))
            {
                return null;
            }

            var exactMatch = validAttributeNames.FirstOrDefault(name => string.Equals(name, normalizedValue, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrWhiteSpace(exactMatch))
            {
                return exactMatch;
            }

            // Longest names are tried first so that "CreatedBy [Text]" resolves to "CreatedBy" and
            // not to a shorter name such as "Created".
            foreach (var validName in validAttributeNames.OrderByDescending(name => name.Length))
            {
                if (normalizedValue.StartsWith(validName, StringComparison.OrdinalIgnoreCase) &&
                    (normalizedValue.Length == validName.Length || normalizedValue[validName.Length] == ' ' || normalizedValue[validName.Length] == '['))
                {
                    return validName;
                }
            }

            // The text is non-empty here, so the result is the first word; it is never null at
            // this point.
            return normalizedValue.Split(' ')[0];
        }

        /// <summary>
        /// Builds, for each foreign-key attribute, the foreign collection, the foreign key name
        /// (default "Id"), and the attribute shown to users in place of the key. The shown
        /// attribute comes from the foreign collection's "LookupAttribute" entry in collection
        /// information. It falls back to the foreign name when that entry is absent or null. Only
        /// the first attribute with a given name is kept.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> GetLookupAttributesSettingsDictionary(List<AttributeInfo> attributes, List<Dictionary<string, object>> collectionInformation)
        {
            Dictionary<string, Dictionary<string, string>> lookupAttributesSettingsDictionary = new Dictionary<string, Dictionary<string, string>>();
            foreach (var attribute in attributes)
            {
                if (attribute.IsForeignKey && attribute.ForeignCollection != null)
                {
                    if (!lookupAttributesSettingsDictionary.ContainsKey(attribute.Name))
                    {
                        var foreignName = attribute.ForeignName ?? "Id";
                        var lookupAttribute = foreignName;
                        // x["Collection"] is read without a null check, so every information row
                        // must carry a non-null "Collection" value or this throws.
                        if (collectionInformation.Any(x => x["Collection"].ToString() == attribute.ForeignCollection))
                        {
                            var collectionInfo = collectionInformation.FirstOrDefault(x => x["Collection"].ToString() == attribute.ForeignCollection);
                            if (collectionInfo != null && collectionInfo.TryGetValue("LookupAttribute", out var collectionLookupAttribute))
                            {
                                lookupAttribute = collectionLookupAttribute?.ToString() ?? foreignName;
                            }
                        }
                        Dictionary<string, string> lookupAttributesSetting = new Dictionary<string, string>()
                        {
                            { "ForeignCollection", attribute.ForeignCollection },
                            { "ForeignName", attribute.ForeignName ?? "Id" },
                            { "LookupAttribute", lookupAttribute ?? "Id" }
                        };
                        lookupAttributesSettingsDictionary.Add(attribute.Name, lookupAttributesSetting);
                    }
                }
            }
            return lookupAttributesSettingsDictionary;
        }

        /// <summary>
        /// Loads every record of each distinct foreign collection once, so lookups in both
        /// directions run in memory. A collection whose fetch fails is left out of the map; callers
        /// check ContainsKey and then keep the raw value.
        /// </summary>
        private async Task<Dictionary<string, List<Dictionary<string, object>>>> GetLookupCollectionData(List<AttributeInfo> attributes)
        {
            Dictionary<string, List<Dictionary<string, object>>> lookupCollectionData = new Dictionary<string, List<Dictionary<string, object>>>();
            foreach (var attribute in attributes)
            {
                if (attribute.IsForeignKey && attribute.ForeignCollection != null)
                {
                    if (!lookupCollectionData.ContainsKey(attribute.ForeignCollection))
                    {
                        DorravelWorkspaceComponentActionRequest foreignCollectionActionRequest = new DorravelWorkspaceComponentActionRequest()
                        {
                            Action = Dorravel.Workspace.Abstractions.Core.Actions.Get().Provider().Database().GetRecords,
                            Data = new GetRecordsModel()
                            {
                                Collection = attribute.ForeignCollection
                            },
                        };
                        APIResult result = await _componentContext.RunAction(foreignCollectionActionRequest);
                        if (result.Success && result.Data != null)
                        {
                            // The "as" cast can store null when Data has another type; later
                            // FirstOrDefault calls on that entry would then throw.
                            lookupCollectionData.Add(attribute.ForeignCollection, result.Data as List<Dictionary<string, object>>);
                        }
                    }
                }
            }
            return lookupCollectionData;
        }

        /// <summary>
        /// Loads attribute metadata for each distinct foreign collection, used only to show the
        /// lookup attribute's datatype in export headers. Failed fetches are left out.
        /// </summary>
        private async Task<Dictionary<string, List<AttributeInfo>>> GetLookupCollectionAttributes(List<AttributeInfo> attributes)
        {
            Dictionary<string, List<AttributeInfo>> lookupCollectionAttributes = new Dictionary<string, List<AttributeInfo>>();
            foreach (var attribute in attributes)
            {
                if (attribute.IsForeignKey && attribute.ForeignCollection != null)
                {
                    if (!lookupCollectionAttributes.ContainsKey(attribute.ForeignCollection))
                    {
                        DorravelWorkspaceComponentActionRequest actionRequest = new DorravelWorkspaceComponentActionRequest()
                        {
                            Action = Dorravel.Workspace.Abstractions.Core.Actions.Get().Provider().Database().GetCollectionAttributes,
                            Data = new GetCollectionAttributesModel()
                            {
                                Collection = attribute.ForeignCollection
                            },
                        };
                        APIResult result = await _componentContext.RunAction(actionRequest);
                        if (result.Success && result.Data != null)
                        {
                            lookupCollectionAttributes.Add(attribute.ForeignCollection, result.Data as List<AttributeInfo>);
                        }
                    }
                }
            }
            return lookupCollectionAttributes;
        }

        /// <summary>
        /// Names are compared case-insensitively, so "createdby" in a sheet counts as a default
        /// attribute.
        /// </summary>
        private static HashSet<string> GetDefaultAttributeNames()
        {
            return DefaultAttributes.Descriptions
                .Select(x => x["Name"])
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Does nothing unless default attributes are included. Blank default values from the sheet
        /// are removed first so that AppendDefaultAttributes can fill them for the insert or update
        /// mode. Non-blank values from the sheet stay in the record.
        /// </summary>
        private static void PrepareDefaultAttributes(Dictionary<string, object> record, Guid userId, bool isCreateMode, bool includeDefaultAttributes)
        {
            if (!includeDefaultAttributes)
            {
                return;
            }

            var defaultAttributeNames = GetDefaultAttributeNames();
            foreach (var name in defaultAttributeNames)
            {
                if (record.TryGetValue(name, out var value) && (value == null || string.IsNullOrWhiteSpace(value?.ToString())))
                {
                    record.Remove(name);
                }
            }

            DefaultAttributes.AppendDefaultAttributes(record, userId, isCreateMode);
        }

        /// <summary>
        /// Finds the key value to store for a matched foreign row. It tries the foreign name, then
        /// "Id", and finally the lookup attribute itself when it differs from the foreign name.
        /// Null values count as missing at every step.
        /// </summary>
        private static bool TryGetLookupValue(Dictionary<string, object> lookupData, string foreignName, string lookupAttribute, out object value)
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
                lookupData.TryGetValue(lookupAttribute, out value) &&
                value != null)
            {
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Converts a cell string in place to the CLR type of the attribute's datatype; null values
        /// and unlisted types stay as they are. Any parse failure is wrapped with the attribute
        /// name and rethrown, which makes the caller fail the whole import.
        /// </summary>
        public void ParseData(Dictionary<string, object> curRecord, string key, AttributeInfo attribute)
        {
            if (curRecord.ContainsKey(key) && curRecord[key] != null)
            {
                string type = attribute.Datatype.ToString();
                try
                {
                    switch (type)
                    {
                        // The switch compares enum names as strings, so renaming an
                        // AttributeDataType member silently moves that type to the default branch.
                        case "UniqueIdentifier":
                            curRecord[key] = Guid.Parse(curRecord[key].ToString());
                            break;
                        case "Integer":
                            // Parsing uses the current culture, so decimal separators in the sheet
                            // must match the server culture.
                            curRecord[key] = int.Parse(curRecord[key].ToString());
                            break;
                        case "Float":
                            curRecord[key] = float.Parse(curRecord[key].ToString());
                            break;
                        case "Decimal":
                            curRecord[key] = decimal.Parse(curRecord[key].ToString());
                            break;
                        case "DateTime":
                            // Explicit formats are tried first with AssumeUniversal, so a value
                            // without an offset is read as UTC. Example: "2024-01-31" becomes
                            // midnight UTC. If none match, DateTime.Parse uses the current culture
                            // and local time before conversion to UTC.
                            var rawDateTime = curRecord[key].ToString().Trim();
                            string[] dateTimeFormats =
                            {
                                "MM/dd/yyyy HH:mm:ss",
                                "yyyy-MM-dd HH:mm:ss",
                                "dd/MM/yyyy HH:mm:ss",
                                "yyyy-MM-dd"
                            };
                            if (DateTime.TryParseExact(rawDateTime, dateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var parsedDateTime))
                            {
                                curRecord[key] = parsedDateTime.ToUniversalTime();
                            }
                            else
                            {
                                curRecord[key] = DateTime.Parse(curRecord[key].ToString()).ToUniversalTime();
                            }
                            break;
                        case "Boolean":
                            curRecord[key] = bool.Parse(curRecord[key].ToString());
                            break;
                        case "Money":
                            curRecord[key] = decimal.Parse(curRecord[key].ToString());
                            break;
                        case "Image":
                            // Images travel as a JSON number array, matching the "[1,2,3]" text
                            // written on export. Each number is cast to byte, so values above 255
                            // wrap; for example, 256 becomes 0.
                            uint[] imageValue = JsonSerializer.Deserialize<uint[]>(curRecord[key].ToString());
                            curRecord[key] = imageValue.Select(x => (byte)x).ToArray();
                            break;
                        case "IntegerArray":
                            curRecord[key] = JsonSerializer.Deserialize<int[]>(curRecord[key].ToString());
                            break;
                        case "BooleanArray":
                            curRecord[key] = JsonSerializer.Deserialize<bool[]>(curRecord[key].ToString());
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception e)
                {
                    throw new Exception($"Error parsing {key}: {e.Message}", e);
                }
            }
        }

        /// <summary>
        /// Template download. It runs the export with records turned off. Locale, filters and
        /// select settings are passed on, but the empty records mean they do not change the output.
        /// A null request throws before the export and is reported as a generic error.
        /// </summary>
        public async Task<APIResult> GetTemplate(object obj)
        {
            try
            {
                ExportExcelModel requestData = ActionHelper.DeserializeSingleValue<ExportExcelModel>(obj);
                string collection = requestData?.Collection ?? "";
                List<DatabaseQuerySearchItem> parameters = new List<DatabaseQuerySearchItem>();
                ExportExcelModel exportExcelModel = new ExportExcelModel() { Collection = collection, RecordsInculded = false, Locale = requestData.Locale, Parameters = requestData.Parameters, SelectSettings = requestData.SelectSettings };
                APIResult result = await ExportExcel(exportExcelModel);

                return result;
            }
            catch (ArgumentException e)
            {
                return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(e.Message);
            }
            catch (InvalidOperationException e)
            {
                return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(e.Message);
            }
            catch (Exception e)
            {
                return ErrorCodes.Get().Generic().GENERIC.GetAPIResult(e.Message);
            }
        }
    }
}
