/*
 * Carries an export request: the collection to read, search parameters, select settings, a locale
 * and a records flag.
 */
using Dorravel.Workspace.Abstractions.Providers.Database;

namespace Dorravel.Workspace.App.ImportExport.Models
{
   public class ExportExcelModel
   {
      public string? Collection { get; set; }
      public List<DatabaseQuerySearchItem>? Parameters { get; set; }
      public SelectSettings? SelectSettings { get; set; }
      public string? Locale { get; set; }
      public bool RecordsInculded { get; set; }
   }
}
