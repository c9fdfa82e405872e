/*
 * Holds the three import and export action identifier strings as public fields on a plain object.
 */
namespace Dorravel.Workspace.App.ImportExport
{
   public class ImportExportAppActions
   {
      public string ImportExcel = "HWS_APP_IMPORT_EXPORT_IMPORT_EXCEL";
      public string ExportExcel = "HWS_APP_IMPORT_EXPORT_EXPORT_EXCEL";
      public string GetTemplate = "HWS_APP_IMPORT_EXPORT_GET_TEMPLATE";
   }
}
