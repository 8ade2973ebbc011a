/*
 * Holds one static read-only address of an ASMX web service operation.
 */
namespace DorbeVex.SAgent.Contracts
{
    public class Urls
    {
		public static readonly string UploadAgentUrl = "http://backup-upload.example/Upload/downloads/upload.asmx?op=UploadAgent";
    }
}
