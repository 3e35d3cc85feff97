// Stand-in for Raygun's crash-reporting client: a report is written as JSON to a local folder instead of being sent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Mindscape.Raygun4Net
{
    public class RaygunClient
    {
        // Reports go to LocalApplicationData/Raygun, one file each.
        private static string ReportDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Raygun");

        // The API key names the application at Raygun's service; no report leaves this machine.
        public RaygunClient(string apiKey)
        {
        }

        public string ApplicationVersion { get; set; }

        public RaygunIdentifierMessage UserInfo { get; set; }

        /// <summary>
        /// The user the reports are about, when no UserInfo is given.
        /// </summary>
        public string User { get; set; }

        public void Send(Exception exception)
        {
            Send(exception, null, null);
        }

        /// <summary>
        /// Sends the report on a pool thread; a failure to write it is lost, as one to send it would be.
        /// </summary>
        public void SendInBackground(Exception exception, IList<string> tags, IDictionary userCustomData)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    Send(exception, tags, userCustomData);
                }
                catch (Exception)
                {
                }
            });
        }

        public void Send(Exception exception, IList<string> tags, IDictionary userCustomData)
        {
            var report = new
            {
                OccurredOn = DateTime.UtcNow,
                MachineName = Environment.MachineName,
                ApplicationVersion,
                User = UserInfo ?? (User == null ? null : new RaygunIdentifierMessage(User)),
                Tags = tags,
                UserCustomData = userCustomData,
                Error = new { ClassName = exception.GetType().FullName, exception.Message, Details = exception.ToString() }
            };
            // A value that can't be serialized is left out rather than losing the report.
            var json = JsonConvert.SerializeObject(report, Formatting.Indented, new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Error = (s, e) => e.ErrorContext.Handled = true
            });
            Directory.CreateDirectory(ReportDirectory);
            File.WriteAllText(Path.Combine(ReportDirectory, $"{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{Guid.NewGuid():N}.json"), json);
        }
    }
}
