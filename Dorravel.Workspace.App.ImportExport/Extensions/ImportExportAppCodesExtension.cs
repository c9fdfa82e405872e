/*
 * Groups the import/export result codes into two holder classes and exposes them through
 * ImportExportApp extension methods on ErrorCodes and SuccessCodes, so callers reach a code as a
 * member of the returned holder. Every code is a ResultCode built from a flag, an identifier equal
 * to its field name and a readable message. All the error codes pass false and the single success
 * code passes true. Because the fields use instance initializers, each new holder creates its own
 * ResultCode objects.
 */
using Dorravel.Workspace.Abstractions.Core;

namespace Dorravel.Workspace.App.ImportExport.Extensions
{
   public class ImportExportAppErrorCodes
   {
      /// <summary>
      /// Two ImportExportApp calls return distinct holders, so their fields are distinct objects
      /// even when the codes match.
      /// </summary>
      public ResultCode COLLECTION_NOT_VALID = new(false, "COLLECTION_NOT_VALID", "Collection is not valid");
      public ResultCode FILE_NOT_VALID = new(false, "FILE_NOT_VALID", "File is not valid");
      public ResultCode NO_FILE_PROVIDED = new(false, "NO_FILE_PROVIDED", "No file provided");
      public ResultCode FILE_FORMAT_NOT_SUPPORTED = new(false, "FILE_FORMAT_NOT_SUPPORTED", "File format is not supported");
      public ResultCode FILE_READ_ERROR = new(false, "FILE_READ_ERROR", "File could not be read");
      public ResultCode FILE_EMPTY = new(false, "FILE_EMPTY", "File is empty");
      public ResultCode COLLECTION_ATTRIBUTES_NOT_FOUND = new(false, "COLLECTION_ATTRIBUTES_NOT_FOUND", "Collection attributes not found");
      public ResultCode INVALID_HEADER = new(false, "INVALID_HEADER", "Invalid header");
      public ResultCode NO_COLUMN_HEADER_FOUND = new(false, "NO_COLUMN_HEADER_FOUND", "No column header found");
      public ResultCode REQUIRED_ATTRIBUTE_MISSING = new(false, "REQUIRED_ATTRIBUTE_MISSING", "Required attribute missing");
      public ResultCode CANNOT_UPDATE_RECORDS_WITH_ID = new(false, "CANNOT_UPDATE_RECORDS_WITH_ID", "Cannot update records with id");
   }

   public class ImportExportAppSuccessCodes
   {
      public ResultCode RECORDS_IMPORTED_SUCCESSFULLY = new(true, "RECORDS_IMPORTED_SUCCESSFULLY", "Records imported successfully");
   }

   public static class ImportExportAppCodesExtension
   {
      /// <summary>
      /// Builds a new instance on every call; the ErrorCodes argument is ignored.
      /// </summary>
      public static ImportExportAppErrorCodes ImportExportApp(this ErrorCodes ev)
      {
         return new ImportExportAppErrorCodes();
      }

      /// <summary>
      /// Builds a new instance on every call; the SuccessCodes argument is ignored.
      /// </summary>
      public static ImportExportAppSuccessCodes ImportExportApp(this SuccessCodes ev)
      {
         return new ImportExportAppSuccessCodes();
      }
   }
}
