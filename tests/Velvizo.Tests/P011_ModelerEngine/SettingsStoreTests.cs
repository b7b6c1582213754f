/*
 * Round-trips site and redirect buckets through VelvizoSettings.Save and Load, and a SetupInfo
 * through Save and LoadSettings. All of it runs inside a temporary XDG_DATA_HOME folder. The
 * finally block restores the variable and deletes the folder even when an assertion fails. Running
 * in its own non-parallel collection keeps other tests from seeing the changed variable.
 */
using System;
using System.IO;
using Velvizo.Database.Manager;
using Velvizo.ModelerEngine.Transport;
using Velvizo.Standalone.Settings;
using Xunit;

namespace Velvizo.Tests.P011_ModelerEngine
{
    /// <summary>
    /// xUnit joins a test class to this definition by the string name, which here is
    /// nameof(SettingsStoreTests) rather than the definition's own class name.
    /// </summary>
    [CollectionDefinition(nameof(SettingsStoreTests), DisableParallelization = true)]
    public class SettingsStoreCollection { }

    // ObjectStorer writes under LocalApplicationData, which Mono takes from XDG_DATA_HOME: the test
    // points it at a temporary folder so a real user's settings are never touched.
    [Collection(nameof(SettingsStoreTests))]
    public class SettingsStoreTests
    {
        [Fact]
        public void SitesRedirectsAndSetupAreSavedAndLoadedBack()
        {
            var old = System.Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            var dir = Path.Combine(Path.GetTempPath(), "velvizo-p011-" + Guid.NewGuid().ToString("N"));
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            try
            {
                // Fails before anything is saved if LocalApplicationData does not follow the
                // variable.
                Assert.Equal(dir, System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData));
                var site = SiteRecord.CreateEmptyRecord();
                site.Bucket.Address = "127.0.0.1";
                site.Bucket.Port = 8080;
                site.Environment.Host = "localhost";
                site.Environment.DatabaseName = "shop";
                site.MainForm.PackageName = "Main";
                site.MainForm.ObjectName = "Home";
                var redirect = RedirectRecord.CreateEmptyRecord();
                redirect.Bucket.Port = 8081;
                redirect.Target = "http://127.0.0.1:8080/";
                // Buckets is keyed by name and holds both record kinds. Load has to bring each
                // back as its own type, which IsType checks.
                var settings = new VelvizoSettings();
                settings.Buckets["shop"] = site;
                settings.Buckets["old"] = redirect;
                settings.Save();
                var setup = new SetupInfo { MasterDbType = DatabaseAdapterType.PostgreSQL, ServerName = "127.0.0.1", MasterDbName = "master" };
                setup.MasterDbCredentials.User = "velvizo";
                setup.Save();

                var loaded = VelvizoSettings.Load();
                var s = Assert.IsType<SiteRecord>(loaded.Buckets["shop"]);
                Assert.Equal("http://127.0.0.1:8080/", s.GetPrefix());
                // ServerType and Credentials are never set above, so the expected Firebird and
                // authenticated values come from the records' defaults.
                Assert.Equal(DatabaseAdapterType.Firebird, s.Environment.ServerType);
                // These ToString forms are "Host:DatabaseName" and "PackageName.ObjectName".
                Assert.Equal("localhost:shop", s.Environment.ToString());
                Assert.Equal("Main.Home", s.MainForm.ToString());
                Assert.True(s.Credentials.Authenticated);
                var r = Assert.IsType<RedirectRecord>(loaded.Buckets["old"]);
                Assert.Equal(8081, r.Bucket.Port);
                Assert.Equal("http://127.0.0.1:8080/", r.Target);
                // IsEqualTo compares the loaded setup with the one saved, including the server,
                // master name and user.
                Assert.True(SetupInfo.LoadSettings().IsEqualTo(setup));
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", old);
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
