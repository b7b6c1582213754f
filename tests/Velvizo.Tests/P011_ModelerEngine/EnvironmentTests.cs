/*
 * Environment commands create, rename and drop a database named after the environment, checked
 * through the fixture's DatabaseExists. One test walks an environment through create, list, info,
 * modify, rename and drop, trying a refused case after each step; the other grants a user access
 * to the fixture's environment database.
 */
using Velvizo.Database.Manager;
using Velvizo.ModelerEngine.Front;
using Xunit;

namespace Velvizo.Tests.P011_ModelerEngine
{
    [Collection(nameof(ModelerCollection))]
    public class EnvironmentTests
    {
        readonly ModelerFixture _f;
        public EnvironmentTests(ModelerFixture f) { _f = f; }

        [Fact]
        public void EnvironmentIsCreatedListedModifiedRenamedAndDropped()
        {
            var f = _f.Service.CommandFactory;
            var create = f.CreateEnvironment();
            create.Request.Name = _f.Prefix + "e";
            create.Request.SolutionId = _f.SolutionId;
            create.Request.AdapterId = DatabaseAdapterType.Firebird;
            create.Request.Integrated = true;
            long id = _f.Run(create).Response.EnvironmentId;
            Assert.True(_f.DatabaseExists(_f.Prefix + "e"));
            // Creating an environment a second time under the same name is refused.
            _f.Refused(create);
            var list = f.ListEnvironments();
            list.Request.SolutionId = _f.SolutionId;
            Assert.Contains(_f.Run(list).Response.Environments, e => e.Id == id && e.Name == _f.Prefix + "e" && e.AdapterId == (int)DatabaseAdapterType.Firebird);
            var info = f.GetEnvironmentInfo();
            info.Request.EnvironmentId = id;
            var record = _f.Run(info).Response.Environment;
            Assert.Equal(_f.Prefix + "e", record.Name);
            Assert.Equal(_f.SolutionId, record.SolutionId);
            Assert.True(record.Integrated);

            var modify = f.ModifyEnvironment();
            modify.Request.EnvironmentId = id;
            modify.Request.Name = _f.Prefix + "f";
            modify.Request.Integrated = true;
            _f.Run(modify);
            // Changing the name through ModifyEnvironment also renames the database.
            Assert.True(_f.DatabaseExists(_f.Prefix + "f") && !_f.DatabaseExists(_f.Prefix + "e"));
            // The fixture's own environment name is already taken, so the change is refused.
            modify.Request.Name = _f.EnvironmentName;
            _f.Refused(modify);
            var rename = f.RenameEnvironment();
            rename.Request.EnvironmentId = id;
            rename.Request.Name = _f.Prefix + "g";
            _f.Run(rename);
            Assert.True(_f.DatabaseExists(_f.Prefix + "g") && !_f.DatabaseExists(_f.Prefix + "f"));
            // An empty name is refused.
            rename.Request.Name = "";
            _f.Refused(rename);

            var drop = f.DropEnvironment();
            drop.Request.EnvironmentId = id;
            _f.Run(drop);
            Assert.False(_f.DatabaseExists(_f.Prefix + "g"));
            // After the drop the id is gone from the list, and dropping it again is refused.
            Assert.DoesNotContain(_f.Run(f.ListEnvironments()).Response.Environments, e => e.Id == id);
            _f.Refused(drop);
        }

        [Fact]
        public void UserIsGrantedAccessToAnEnvironment()
        {
            var grant = Factory.GrantAccess(_f.Node);
            grant.Request.Environment.AdapterType = DatabaseAdapterType.Firebird;
            grant.Request.Environment.DatabaseName = _f.EnvironmentName;
            grant.Request.Environment.Integrated = true;
            grant.Request.Granted.Integrated = true;
            grant.Request.Granted.User = "velvizo";
            // An integrated grant must succeed; its error message is shown if it does not.
            Factory.ExecuteAndCatch(grant);
            Assert.True(grant.Response.Success, grant.Response.UserErrorMessage);
            // The same grant switched to a password login is expected to fail.
            grant.Request.Granted.Integrated = false;
            grant.Request.Granted.Password = "Secret123";
            Factory.ExecuteAndCatch(grant);
            Assert.False(grant.Response.Success);
        }
    }
}
