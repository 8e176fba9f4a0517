using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using DalnoDex.Core.Clients;
using DalnoDex.Core.Services.Application;
using DalnoDex.Core.Services.Environment;
using DalnoDex.FrontEnd.DalreVel.Services;
using DalnoDex.FrontEnd.DalreVel.Settings;
using DalnoDex.Tests.Server;
using Xunit;

namespace DalnoDex.Tests.StandaloneApp
{
    public class StandaloneAppSyncTests
    {
        /// <summary>Apps root in the test's client folder instead of the Windows product folder.</summary>
        private sealed class TestPathService : StandaloneAppPathService
        {
            private readonly string _root;
            /// <summary>
            /// No environment is passed, and only the apps root is replaced.
            /// </summary>
            public TestPathService(string root) : base(null) { _root = root; }
            public override string GetAppsRootFolder() => _root;
        }

        [Fact]
        public async Task SyncDownloadsVerifiesAndInstallsTheListedApps()
        {
            using var server = new TestServer();
            // As DalreVel joins them: the base URL from its first argument, its test-stage apps folder.
            StandaloneTestSettings.BaseUrl = server.BaseUrl;
            // A unique product name keeps runs from sharing an install folder. The finally block
            // deletes it.
            var environment = new WindowsEnvironmentService("DalreVelTest" + Guid.NewGuid().ToString("N"), "BeltaLor");
            var paths = new StandaloneTestAppPathService(environment);
            var sync = new StandaloneAppDistributionService(
                new StandaloneAppListClient(server.Client(), StandaloneTestSettings.StandaloneListUrl),
                paths,
                new StandaloneAppDownloadService(paths, StandaloneAppManifestValidator.CreateFromEmbeddedKey));
            // lastTotal starts at -1, so the equality check fails if progress is never reported.
            long lastDone = 0, lastTotal = -1;
            try
            {
                var app = Assert.Single(await sync.SyncAsync((total, done) => { lastTotal = total; lastDone = done; }));

                Assert.Equal(lastTotal, lastDone);
                Assert.Equal(StandaloneAppInstallState.UpToDate, paths.GetInstallState(app));
                Assert.Equal(File.ReadAllBytes(server.Data("apps", "hello", "1.0.0", "run.cmd")),
                    File.ReadAllBytes(Path.Combine(paths.GetAppVersionFolder("hello", "1.0.0"), "run.cmd")));
                // Only the version folder stays: no zip or temporary folder.
                Assert.Single(Directory.GetFileSystemEntries(paths.GetAppFolder("hello")));
            }
            finally
            {
                // This deletes the parent of the product folder, which removes everything the run
                // created.
                Directory.Delete(Path.GetDirectoryName(environment.GetProductFolder()), true);
            }
        }

        [Fact]
        public async Task ZipWithAnotherHashIsNotInstalled()
        {
            using var server = new TestServer();
            var paths = new TestPathService(server.ClientDir);
            var app = Assert.Single((await new StandaloneAppListClient(server.Client()).GetListAsync()).Apps);
            // These are 64 hex characters, the length of a SHA-256 digest, but not the zip's
            // digest.
            app.ZipSha256 = new string('0', 64);

            await Assert.ThrowsAsync<InvalidOperationException>(() =>
                new StandaloneAppDownloadService(paths, StandaloneAppManifestValidator.CreateFromEmbeddedKey).DownloadAsync(app, null));

            Assert.Equal(StandaloneAppInstallState.NotInstalled, paths.GetInstallState(app));
            // A refused download leaves nothing behind in the app folder.
            Assert.Empty(Directory.GetFileSystemEntries(paths.GetAppFolder("hello")));
        }

        [Theory]
        [InlineData("manifest.json")] // the signature no longer matches
        [InlineData("run.cmd")]       // the file's hash no longer matches the manifest
        public async Task TamperedAppIsRefused(string tamperedFile)
        {
            using var server = new TestServer();
            var dir = Path.Combine(server.ClientDir, "app");
            using (var http = new HttpClient())
            using (var zip = new ZipArchive(await http.GetStreamAsync(server.BaseUrl + "/apps/hello/1.0.0.zip")))
            {
                zip.ExtractToDirectory(dir);
            }
            // "local" matches the KeyId that the server's list gives the app.
            var validator = StandaloneAppManifestValidator.CreateFromEmbeddedKey("local");
            // The untouched extract must pass first, so the failure below comes only from the
            // edit.
            validator.ValidateAll(dir, true);

            // Appending a single space is enough to change the file's bytes.
            File.AppendAllText(Path.Combine(dir, tamperedFile), " ");

            Assert.Throws<InvalidOperationException>(() => validator.ValidateAll(dir, true));
        }
    }
}
