/*
 * Compares a version string fetched from a remote URL with the one stored in a local version.txt.
 * When they differ, it fetches a JSON directory listing and downloads each listed file into the
 * current directory, then records the new version. It then starts ElvevioLauncher.exe whether or
 * not the update succeeded. The new version is written only after every download finishes, so an
 * exception mid-update leaves the old version recorded and the next run tries again.
 */
using System;
using System.Net;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace DrasaNo
{
    class Program
    {
        private static string repoUrl = Environment.GetEnvironmentVariable("DRASANO_REPO_URL") ?? "https://api.github.com/repos/example-owner/example-repo/contents";
        private static string versionFileUrl = Environment.GetEnvironmentVariable("DRASANO_VERSION_URL") ?? "https://raw.githubusercontent.com/example-owner/example-repo/main/version.txt";
        private static string localVersionFile = "version.txt";

        static async Task Main(string[] args)
        {
            // Stays "/offline" on any caught exception and also when no update is needed; only a
            // completed update switches it.
            string launchArg = "/offline";

            try
            {
                string latestVersion = GetLatestVersion();
                // A missing local file counts as "0.0.0". The comparison is plain string
                // inequality, so "1.0" against "1.0.0" still triggers an update.
                string localVersion = File.Exists(localVersionFile)
                    ? File.ReadAllText(localVersionFile).Trim()
                    : "0.0.0";

                if (latestVersion != localVersion)
                {
                    Console.WriteLine($"New version available: {latestVersion}");

                    // Загружаем файлы из репозитория
                    await DownloadAndUpdateFiles();

                    // Сохраняем новую версию
                    File.WriteAllText(localVersionFile, latestVersion);
                    Console.WriteLine("Update applied successfully!");
                    launchArg = "/updated";
                }
                else
                {
                    Console.WriteLine("You are using the latest version.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error updating application: {ex.Message}");
            }

            // Запускаем ElvevioLauncher
            LaunchApplication(launchArg);
        }

        private static string GetLatestVersion()
        {
            using (var client = new WebClient())
            {
                client.Headers.Add("User-Agent", "request");
                return client.DownloadString(versionFileUrl).Trim();
            }
        }

        private static async Task DownloadAndUpdateFiles()
        {
            using (var client = new WebClient())
            {
                client.Headers.Add("User-Agent", "request");
                var json = client.DownloadString(repoUrl);
                var files = JArray.Parse(json);

                foreach (var file in files)
                {
                    // Only top-level entries of type "file" are fetched; directories are not
                    // descended into. The two named binaries are never overwritten.
                    if (file["type"].ToString() == "file" &&
                        file["name"].ToString() != "Newtonsoft.Json.dll" &&
                        file["name"].ToString() != "DrasaNo.exe")
                    {
                        string fileUrl = file["download_url"].ToString();
                        string filePath = file["path"].ToString();

                        DownloadFile(fileUrl, filePath);
                    }
                }
            }
        }

        private static void DownloadFile(string url, string path)
        {
            using (var client = new WebClient())
            {
                // The listing's path is joined to the working directory, not the executable's
                // folder. Missing folders are created first, and existing files are replaced.
                string localPath = Path.Combine(Directory.GetCurrentDirectory(), path);
                string directory = Path.GetDirectoryName(localPath);

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                client.DownloadFile(url, localPath);
                Console.WriteLine($"Downloaded: {path}");
            }
        }

        private static void LaunchApplication(string args)
        {
            // The launcher is started without waiting for it, and Main returns right after.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "ElvevioLauncher.exe",
                Arguments = args,
                UseShellExecute = false
            });
        }
    }
}
