/*
 * Exposes those action identifiers as an extension on AppActions, building a new holder on every
 * call.
 */
using Dorravel.Workspace.Abstractions.Core;

namespace Dorravel.Workspace.App.ImportExport
{
   public static class ImportExportAppActionsExtension
   {
      public static ImportExportAppActions ImportExport(this AppActions ev)
      {
         return new ImportExportAppActions();
      }
   }
}
