using Dorravel.Workspace.Abstractions.Core;
using Microsoft.AspNetCore.Http;

namespace Dorravel.Workspace.App.ImportExport.Interfaces
{
   /// <summary>
   /// The actions the host routes to the app through the ImportExportAppActions identifiers.
   /// </summary>
   public interface IImportExportApp
   {
      Task<APIResult> ExportExcel(object obj);
      Task<APIResult> ImportExcel(object obj, IFormFile? file = null, List<IFormFile>? formFiles = null);
      Task<APIResult> GetTemplate(object obj);
   }
}
