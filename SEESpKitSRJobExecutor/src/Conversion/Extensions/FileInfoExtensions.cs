using System;
using System.IO;

namespace SEESpKitSRJobExecutor.Conversion.Extensions
{
    /// <summary>
    /// Outcome of FileExists: IsFileExists is null when the check itself failed, and then
    /// ExceptionCaught holds why.
    /// </summary>
    public class FileExistsResult
    {
        public bool? IsFileExists { get; set; }
        public Exception ExceptionCaught { get; set; }
    }

    public static class FileInfoExtensions
    {
        /// <summary>
        /// Tells a missing file (false) apart from one whose existence cannot be checked, such as
        /// an invalid path or a denied folder (null, with the exception).
        /// </summary>
        public static FileExistsResult FileExists(this FileInfo fileInfo)
        {
            try
            {
                FileAttributes attributes = File.GetAttributes(fileInfo.FullName);
                return new FileExistsResult { IsFileExists = (attributes & FileAttributes.Directory) == 0 };
            }
            catch (FileNotFoundException)
            {
                return new FileExistsResult { IsFileExists = false };
            }
            catch (DirectoryNotFoundException)
            {
                return new FileExistsResult { IsFileExists = false };
            }
            catch (Exception ex)
            {
                return new FileExistsResult { ExceptionCaught = ex };
            }
        }
    }
}
