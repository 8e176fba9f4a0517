/*
 * The code asks a server whether a newer build of the running application exists and, if so,
 * downloads and starts its installer. CheckApplicationVersionAsync posts the product name and
 * machine name as form data to the check endpoint, compares the entry assembly version with the
 * returned one, and asks the user with a Yes/No box. Answering No shuts the application down.
 * Otherwise the same form pairs are posted to the update endpoint, the body is saved to a temp
 * file, renamed to the served file name inside the temp directory, and launched, elevated when the
 * process is not an administrator. EnumerableFromObject turns the anonymous parameter object into
 * those form pairs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using DalnoDex.Common.Scenarios;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using System.Runtime.Serialization;

namespace DalnoDex.FrontEnd.Zenledor.Scenarios
{
    public class CheckApplicationVersionSubScenario : ViewModelScenarioBase
    {
        [DataContract]
        public class CheckVersionResponse
        {
            [DataMember(Name = "status")]
            public string Status { get; set; }

            [DataMember(Name = "version")]
            public string Version { get; set; }
        }
        public static string AppVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();

        public CheckApplicationVersionSubScenario(ViewModelScenarioBase scenario)
        :base(scenario.EnvironmentService, scenario.MainWindowViewModel)
        {
        }

        public async Task CheckApplicationVersionAsync(string baseUrl, string productName)
        {
            Logger.Info("CheckApplicationVersion Start");

            var client = new HttpClient();

            var postParameter = new
            {
                pname = productName,
                hostname = Environment.MachineName,
            };

            // The anonymous object's property names become the form keys "pname" and "hostname".
            var dictionary = EnumerableFromObject(postParameter);

            var content = new FormUrlEncodedContent(dictionary);

            // check
            var response = await client.PostAsync($"{baseUrl}/app/check_version", content);

            response.EnsureSuccessStatusCode();

            var result = await response.Content.ReadAsStringAsync();

            var obj = CoreJsonConverter.DeserializeObject<CheckVersionResponse>(result);

            var bool_needUpdate = (System.Version.Parse(AppVersion) < System.Version.Parse(obj.Version));

            Logger.Info("LocalVersion =" + AppVersion);
            Logger.Info("RemoteVersion=" + obj.Version);
            Logger.Info("HasNeedUpdate=" + bool_needUpdate);

            if (!bool_needUpdate)
            {
                return;
            }

            // Declining the update exits the application instead of running the older version.
            if (MessageBox.Show("We found a newer version of the application. Update is required.", "Information", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.No)
            {
                Shutdown();
                return;
            }

            // update
            var tempFile = Path.GetTempFileName();
            string fileName;

            using (var fileStream = File.OpenWrite(tempFile))
            {
                // A fresh content object is built from the same pairs for the second post.
                content = new FormUrlEncodedContent(dictionary);
                var updateResponse = await client.PostAsync($"{baseUrl}/app/update", content);
                updateResponse.EnsureSuccessStatusCode();

                using (var memoryStream = await updateResponse.Content.ReadAsStreamAsync())
                {
                    await memoryStream.CopyToAsync(fileStream);
                    await fileStream.FlushAsync();
                }

                fileName = updateResponse.Content.Headers.ContentDisposition.FileName;
            }

            var tempDirectory = Path.GetFullPath(Path.GetTempPath());
            // Quotes are stripped and only the last path segment is kept, so "\"..\\setup.exe\""
            // becomes "setup.exe".
            var servedName = Path.GetFileName(fileName.Replace("\"", ""));
            var filepath = Path.GetFullPath(Path.Combine(tempDirectory, servedName ?? string.Empty));

            // The resolved path must sit directly in the temp directory. The trailing separator is
            // trimmed because GetDirectoryName returns the directory without one. The downloaded
            // temp file is removed before throwing.
            if (string.IsNullOrEmpty(servedName)
                || !string.Equals(Path.GetDirectoryName(filepath),
                                  tempDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                                  StringComparison.OrdinalIgnoreCase))
            {
                File.Delete(tempFile);
                throw new InvalidDataException("Invalid update file name: " + fileName);
            }

            // File.Replace needs an existing destination, so an older installer with the same name
            // is overwritten; otherwise the temp file is moved.
            if (File.Exists(filepath))
            {
                File.Replace(tempFile, filepath, null);
            }
            else
            {
                File.Move(tempFile, filepath);
            }

            try
            {
                // With UAC enabled, a filtered token is not reported as an administrator, so the
                // installer is started with the "runas" verb to request elevation. Cancelling that
                // prompt raises Win32Exception, which the catch logs.
                if (!IsAdministrator())
                {
                    var ps = new ProcessStartInfo(filepath)
                    {
                        Verb = "runas"
                    };

                    Process.Start(ps);
                    Shutdown();
                    return;
                }

                Process.Start(filepath);
            }
            catch (Win32Exception e)
            {
                Logger.Exception(e);
            }
            finally
            {
                // Runs whether the launch succeeded or failed, so the application exits either
                // way.
                Shutdown();
            }
        }

        private static bool IsAdministrator()
        {
            var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static IEnumerable<KeyValuePair<string, string>> EnumerableFromObject(
            object parameters)
        {
            // A sequence of string pairs is passed through unchanged.
            var dictionary = parameters as IEnumerable<KeyValuePair<string, string>>;

            if (dictionary != null)
            {
                return dictionary;
            }

            // Each readable, non-indexed public property becomes a key/value pair. A non-string
            // property fails the string cast, while a null value is kept as null.
            var properties = parameters.GetType()
                                       .GetProperties()
                                       .Where(x => x.CanRead && x.GetIndexParameters().Length == 0)
                                       .ToDictionary(x => x.Name,
                                                     x => (string)x.GetValue(parameters, null));

            return properties.AsEnumerable();
        }
    }
}
