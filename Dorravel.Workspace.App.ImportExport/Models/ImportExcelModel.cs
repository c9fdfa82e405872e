/*
 * Holds an import's target collection and a default-attributes flag.
 */
namespace Dorravel.Workspace.App.ImportExport.Models
{
   public class ImportExcelModel
   {
      public string? Collection { get; set; }
      public bool IncludeDefaultAttributes { get; set; }
   }
}
