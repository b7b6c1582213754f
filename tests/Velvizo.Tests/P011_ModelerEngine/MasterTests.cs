/*
 * Exercises the master-database installer and sessions against the shared fixture's Firebird
 * master, and lists the database adapters. The first test installs a second master and logs into
 * it. It then uninstalls that master and checks that nothing is left installed. Its last install
 * puts the fixture's master back. The other tests in the collection share that fixture, so this
 * restore has to stay the final step.
 */
using Velvizo.Database.Manager;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;
using Xunit;

namespace Velvizo.Tests.P011_ModelerEngine
{
    [Collection(nameof(ModelerCollection))]
    public class MasterTests
    {
        readonly ModelerFixture _f;
        public MasterTests(ModelerFixture f) { _f = f; }

        /// <summary>
        /// Builds the same Firebird setup the fixture uses: empty server name and authenticated
        /// credentials. Only the master name varies.
        /// </summary>
        static SetupInfo Setup(string master)
        {
            var info = new SetupInfo { MasterDbType = DatabaseAdapterType.Firebird, ServerName = "", MasterDbName = master };
            info.MasterDbCredentials.Authenticated = true;
            return info;
        }

        [Fact]
        public void MasterIsInstalledLoggedIntoUninstalledAndConnectedBack()
        {
            var installer = Factory.GetInstaller(_f.Node);
            Assert.Equal(_f.MasterName, installer.GetInstallInfo().MasterDbName);
            // With the first argument true, installing under the fixture's existing master name is
            // expected to fail and fill the error.
            Assert.False(installer.Install(true, Setup(_f.MasterName), out string error));
            Assert.NotEmpty(error);
            Assert.True(installer.Install(true, Setup(_f.Prefix + "n"), out error), error);
            Assert.Equal(_f.Prefix + "n", installer.GetInstallInfo().MasterDbName);
            using (var session = Factory.OpenSession(_f.Node, out error))
            {
                Assert.True(session != null, error);
                // The test expects the first Login on a freshly opened session to fail, and a
                // Login after Logout to succeed.
                Assert.False(session.Login(out error));
                session.Logout();
                Assert.True(session.Login(out error), error);
            }
            // After Uninstall, the "n" database file is gone and GetInstallInfo returns null.
            // Opening a session and a second Uninstall both fail.
            Assert.True(installer.Uninstall(out error), error);
            Assert.False(_f.DatabaseExists(_f.Prefix + "n"));
            Assert.Null(installer.GetInstallInfo());
            Assert.Null(Factory.OpenSession(_f.Node, out error));
            Assert.False(installer.Uninstall(out error));
            // With the first argument false, the just-dropped name is refused, while the
            // still-existing fixture master is accepted.
            Assert.False(installer.Install(false, Setup(_f.Prefix + "n"), out error));
            Assert.True(installer.Install(false, Setup(_f.MasterName), out error), error);
            Assert.Equal(_f.MasterName, installer.GetInstallInfo().MasterDbName);
        }

        [Fact]
        public void AdaptersAndLocalServersAreListed()
        {
            var list = Factory.ListAdapters(_f.Node);
            // ExecuteAndCatch does not assert, so success is checked on the response here.
            Factory.ExecuteAndCatch(list);
            Assert.True(list.Response.Success, list.Response.UserErrorMessage);
            Assert.Contains(list.Response.Adapters, a => a.AdapterType == DatabaseAdapterType.Firebird);
            Assert.Contains(list.Response.Adapters, a => a.AdapterType == DatabaseAdapterType.PostgreSQL);
            // Firebird's local server list is expected to hold only the empty server name that
            // Setup uses.
            Assert.Equal(new[] { "" }, Factory.GetInstaller(_f.Node).GetLocalServerList(DatabaseAdapterType.Firebird));
        }
    }
}
