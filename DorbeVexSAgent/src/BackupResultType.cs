/*
 * Lists backup outcome kinds: file counts, and uploaded, unchanged or error sizes.
 */
namespace DorbeVex.SAgent
{
  public enum BackupResultType
  {
    FileUploaded,
    FileUnchanged,
    FileProcessed,
    ActualUploadedFileSize,
    OriginalUploadedFileSize,
    ErrorFileSize,
    UnchangedFileSize
  }
}
