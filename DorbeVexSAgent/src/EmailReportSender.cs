/*
 * Emails an HTML backup report to each address on the account through the email utilities web
 * service. The subject combines the branded caption, machine, login and a backup type label. The
 * body is a template file whose placeholders are filled with summary counts, up to 20 error rows,
 * and exception or cancel notes. Send returns false at the first error response from the service
 * or on any exception, and true otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using DorbeVex.Common;
using DorbeVex.Common.Logging;
using DorbeVex.SAgent.Contracts;
using VALSAFEN.Contracts.BackupServer.RDSS;
using VALSAFEN.Contracts.Shared;
using DorbeVex.Client.Library;

namespace DorbeVex.SAgent
{
    public static class EmailReportSender
    {
        private static readonly ILog log = LogManager.GetLog(MethodInfo.GetCurrentMethod().DeclaringType);

        public static bool Send(BackupResultsAccumulator backupResult, BackupType backupType)
        {
            try
            {
                var endTime = DateTime.Now;
                var fromAddress = ApplicationSettings.EmailReportsFromAddress;
                // A null or empty configured sender falls back to a fixed default.
                if (string.IsNullOrEmpty(fromAddress))
                    fromAddress = "noreply@backup.example";

                var subject = string.Format("{0} Backup Report - {1} - {2} - {3}",
                                            ApplicationSettings.ApplicationCaptionBranded,
                                            Environment.MachineName,
                                            backupResult.Account.Login,
                                            GetBackupType(backupType));

                var body = CreateBody(backupResult, endTime);

                using (var ws = WS.Init<IEmailUtilities>())
                {
                    // With no addresses nothing is sent and Send returns true. When a send fails,
                    // the addresses before it have already been mailed.
                    foreach (var email in backupResult.Account.EmailsAddresses)
                    {
                        var response = ws.Channel.sendEmail2(email, fromAddress, subject, body, true);

                        if (!string.IsNullOrEmpty(response.argStrErrorMessage))
                        {
                            log.Error("Failed to send backup report email to {0}. Error: {1}", email, response.argStrErrorMessage);
                            return false;
                        }
                        else
                        {
                            log.Info("Backup report email succeccfully sent to {0}", email);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e, "Error while sending backup report email");
                return false;
            }

            return true;
        }

        private static string GetBackupType(BackupType backupType)
        {
            // Later checks override earlier ones, so the precedence is Exchange, then
            // CloudBckp, then VSS, then Online.
            var type = BackupType.Online;
            if (backupType.Has(BackupType.VSS))
                type = BackupType.VSS;
            if (backupType.Has(BackupType.CloudBckp))
                type = BackupType.CloudBckp;
            if (backupType.Has(BackupType.Exchange))
                type = BackupType.Exchange;

            // Online becomes "Normal", and other values use their enum name. For example,
            // VSS|Exchange gives "Exchange (Scheduled)". The suffix is added whether or not the
            // Scheduled flag is set.
            var typeName = type == BackupType.Online ? "Normal" : Enum.GetName(typeof (BackupType), type);

            return string.Format("{0} (Scheduled)", typeName);
        }

        private static string CreateBody(BackupResultsAccumulator backupResult, DateTime endTime)
        {
            // The relative path resolves against the current working directory. A missing file
            // throws, which Send catches and turns into false.
            var mailTmpl = File.ReadAllText(@"Tools\Email_Template.html");

            // For example, 100 processed, 80 uploaded and 15 unchanged give 5 failed.
            var failed = backupResult.TotalFilesProcessedCount -
                               backupResult.UploadedFilesCount - backupResult.UnchangedFilesCount;

            var reportTbl = string.Format(@"Account: {0}<br/>System: {1}<br/>Time: {2}<br/> ", backupResult.Account.Login,
                  Environment.MachineName, endTime.ToString(CultureInfo.InvariantCulture)) +
             
             string.Format(
                 "Unchanged: {0}<br/> Backed UP: {1} <br/> Failed: {2} <br/> Total: {3} <br/> Total Size: {4} <br/>",
                 backupResult.UnchangedFilesCount,
                 backupResult.UploadedFilesCount,
                 failed,
                 backupResult.TotalFilesProcessedCount,
                 backupResult.ActualUploadedFilesSize.ToSizeString(4));

            // Each placeholder is replaced everywhere it occurs in the template. A placeholder not
            // listed here is left as text.
            mailTmpl = mailTmpl.Replace("@@REPORT_TABLE@@", reportTbl);
            mailTmpl = mailTmpl.Replace("@@CURRENT_TIME@@", endTime.ToString(CultureInfo.InvariantCulture));
            mailTmpl = mailTmpl.Replace("@@ERROR_TABLE@@",  GetErrors(backupResult, 20));
            mailTmpl = mailTmpl.Replace("@@ERROR_DETAILS@@", GetExceptionCancelAndWarningAdditionalInfo(backupResult));
            mailTmpl = mailTmpl.Replace("@@PROGRAM_NAME@@", ApplicationSettings.ApplicationCaptionBranded);

            return mailTmpl;
        }

        private static string GetErrors(BackupResultsAccumulator backupResult, int maxErrorsCount)
        {
            if (!backupResult.HasErrors)
                return String.Empty;

            // Produces <table border="0">.
            var res = String.Format(
                @"<table border={0}{1}{0}>", "\"", 0);
            
            var errorsWritten = 0;
            var writtenPaths = new List<string>();
            // FilesErrors pairs an error text key with the list of paths that hit it. The first
            // pass writes one row per distinct error, so each error appears at least once if the
            // cap allows.
            foreach (var error in backupResult.FilesErrors)
            {
                // Post-increment: rows are written while the count before the increment is below
                // the cap. With a cap of 20, at most 20 rows are written.
                if (errorsWritten++ >= maxErrorsCount)
                    break;

                // Uses the first path of each error, so every error list must be non-empty. An
                // empty list throws, and Send catches it.
                var path = error.Value[0];
                writtenPaths.Add(path);
                res += WriteErrorRow(error, path);
            }
            
            // The second pass fills the remaining slots with the other paths. For example, 3
            // errors with 10 paths each and a cap of 20 give 3 rows, then 17 more.
            foreach (var error in backupResult.FilesErrors)
            {
                foreach (var path in error.Value)
                {
                    if (!writtenPaths.Contains(path))
                    {
                        // The break only leaves the inner loop. Each later error fails this check
                        // at once, because the count is already past the cap.
                        if (errorsWritten++ >= maxErrorsCount)
                            break;

                        writtenPaths.Add(path);
                        res += WriteErrorRow(error, path);   
                    }
                }
            }

            res += @"</table>";

            return res;
        }

        /// <summary>
        /// Writes one row: the path, the error text and how many paths share that error. The path
        /// and error text are HTML-encoded.
        /// </summary>
        private static string WriteErrorRow(KeyValuePair<string, List<string>> error, string path)
        {
            const string indent = "    ";
            var cellStart = @"<td valign=""top"">";

            var res = new StringBuilder(@"  <tr>");
            res.Append(indent);
            res.Append(cellStart);
            res.Append(WebUtility.HtmlEncode(path));
            res.Append(@"</td>");
            res.Append(indent);
            res.Append(cellStart);
            res.Append(WebUtility.HtmlEncode(error.Key));
            res.Append(@"</td>");
            res.Append(indent);
            res.Append(cellStart);
            res.Append(error.Value.Count);
            res.Append(@"</td>  </tr>");

            return res.ToString();
        }

        private static string GetExceptionCancelAndWarningAdditionalInfo(BackupResultsAccumulator backupResult)
        {
            // Returns an empty string when there is no exception and the backup was not canceled.
            var res = backupResult.Exception != null
                          ? @"<br>" + WebUtility.HtmlEncode(backupResult.Exception.Message) + "<br>"
                          : String.Empty;

            res += backupResult.Canceled ? @"<br>Backup was canceled" : String.Empty;

            return res;
        }
    }
}
