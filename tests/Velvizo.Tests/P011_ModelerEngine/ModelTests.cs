/*
 * Drives the modeler's commands through the fixture's single open session and solution. Commands
 * expected to succeed go through Run, which asserts success. Commands expected to fail go through
 * Refused. Every test in the collection shares that solution, so each picks its own package names.
 * The duplicate checks only hold while no other test uses "Sales" or "Counter".
 */
using System.Collections.Generic;
using System.Linq;
using Velvizo.Execution.Server.Front;
using Velvizo.ModelerEngine.Commands.Solution;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;
using Xunit;

namespace Velvizo.Tests.P011_ModelerEngine
{
    // The model's organisation: packages, folders, objects moved, renamed and dropped, the tree,
    // searches, selection lists, name checks and per-user preferences, through the commands.
    [Collection(nameof(ModelerCollection))]
    public class ModelTests
    {
        readonly ModelerFixture _f;
        /// <summary>
        /// Each factory call returns a new command object, so a request can be filled and run once.
        /// A command can also be re-run after changing its request, as with free and info below.
        /// </summary>
        Factory Cmd => _f.Service.CommandFactory;
        public ModelTests(ModelerFixture f) { _f = f; }

        /// <summary>
        /// Creates a folder under the container given by type and id, with an empty description,
        /// and returns the new folder's id.
        /// </summary>
        long Folder(string name, ContainerType type, long parent)
        {
            var c = Cmd.CreateFolder();
            c.Request.ObjectInfo.Name = name;
            c.Request.ObjectInfo.ParentType = type;
            c.Request.ObjectInfo.ParentId = parent;
            c.Request.ObjectInfo.Description = "";
            return _f.Run(c).Response.ObjectId;
        }

        /// <summary>
        /// Creates a module directly under a package and returns its module id.
        /// </summary>
        long Module(string name, long package)
        {
            var c = Cmd.CreateModule();
            c.Request.ObjectInfo.Name = name;
            c.Request.ObjectInfo.ParentType = ContainerType.Package;
            c.Request.ObjectInfo.ParentId = package;
            c.Request.ObjectInfo.Description = "";
            return _f.Run(c).Response.ModuleId;
        }

        [Fact]
        public void PackagesFoldersAndTheTree()
        {
            long p = _f.Package("Sales");
            // A second package named "Sales" and a package with an empty name are both expected to
            // be refused.
            var dup = Cmd.CreatePackage();
            dup.Request.Name = "Sales";
            _f.Refused(dup);
            var empty = Cmd.CreatePackage();
            empty.Request.Name = "";
            _f.Refused(empty);

            // ModifyPackage keeps the name and sets the description. RenamePackage then changes
            // only the name, so GetPackageInfo reads "Trade" with "orders".
            var modify = Cmd.ModifyPackage();
            modify.Request.Id = p;
            modify.Request.Name = "Sales";
            modify.Request.Description = "orders";
            _f.Run(modify);
            var rename = Cmd.RenamePackage();
            rename.Request.PackageId = p;
            rename.Request.Name = "Trade";
            _f.Run(rename);
            var info = Cmd.GetPackageInfo();
            info.Request.PackageId = p;
            // Array elements evaluate left to right, so Run fills info.Response before the second
            // element reads it.
            Assert.Equal(new[] { "Trade", "orders" }, new[] { _f.Run(info).Response.PackageRecord.Name, info.Response.PackageRecord.Description });
            Assert.Contains(_f.Run(Cmd.ListPackages()).Response.Packages, x => x.Id == p && x.Name == "Trade");

            long outer = Folder("Outer", ContainerType.Package, p);
            long inner = Folder("Inner", ContainerType.Folder, outer);
            // The outer folder is deliberately left out of the expanded lists, so the tree must
            // load it collapsed. The selection key is "F" followed by the inner folder's id.
            var save = Cmd.SaveExpandedNodes();
            save.Request.ExpandedPackages.Add(p);
            save.Request.ExpandedFolders.Add(inner);
            save.Request.SelectionKey = "F" + inner;
            _f.Run(save);

            // Packages come back keyed by id, with folders nested inside their parents. The
            // expected flags mirror the saved lists.
            var tree = _f.Run(Cmd.LoadModelTree()).Response;
            var package = tree.Packages[p];
            Assert.True(package.Expanded);
            Assert.Equal("Outer", package.Folders.Single().Name);
            Assert.False(package.Folders[0].Expanded);
            Assert.Equal("Inner", package.Folders[0].Folders.Single().Name);
            Assert.True(package.Folders[0].Folders[0].Expanded);
            Assert.Equal("F" + inner, tree.SelectedKey);

            var drop = Cmd.DropPackage();
            drop.Request.PackageId = p;
            _f.Refused(drop); // it holds folders
        }

        [Fact]
        public void ObjectsMovedRenamedFoundAndDropped()
        {
            long p = _f.Package("Stock");
            long q = _f.Package("Spare");
            long folder = Folder("Tools", ContainerType.Package, p);
            long m = Module("Counter", p);
            long other = Module("Other", p);

            // The name is refused where a "Counter" module already exists (package p) and accepted
            // under package q. Re-running the same command with "Core" is refused even under q.
            var taken = Cmd.IsNameAvailable();
            taken.Request.ObjectInfo.Name = "Counter";
            taken.Request.ObjectInfo.ParentType = ContainerType.Package;
            taken.Request.ObjectInfo.ParentId = p;
            _f.Refused(taken);
            var free = Cmd.IsNameAvailable();
            free.Request.ObjectInfo.Name = "Counter";
            free.Request.ObjectInfo.ParentType = ContainerType.Package;
            free.Request.ObjectInfo.ParentId = q;
            _f.Run(free);
            free.Request.ObjectInfo.Name = "Core"; // a library's name
            _f.Refused(free);

            // After the move, listing the folder returns the module as its single entry.
            var move = Cmd.MoveObject();
            move.Request.ObjectId = m;
            move.Request.TargetType = ContainerType.Folder;
            move.Request.TargetId = folder;
            _f.Run(move);
            var inFolder = Cmd.ListObjects();
            inFolder.Request.ListType = ListObjects.ListObjectType.ListFolder;
            inFolder.Request.Id = folder;
            Assert.Equal("Counter", _f.Run(inFolder).Response.Results.Single().Name);
            // Moving a folder into itself is refused.
            var loop = Cmd.MoveObject();
            loop.Request.ObjectId = folder;
            loop.Request.TargetType = ContainerType.Folder;
            loop.Request.TargetId = folder;
            _f.Refused(loop);

            // "Other" now sits directly in the package while the module is inside the folder. The
            // refusal shows names must be unique across folder levels of a package.
            var clash = Cmd.RenameObject();
            clash.Request.ObjectId = m;
            clash.Request.Name = "Other";
            _f.Refused(clash);
            var rename = Cmd.RenameObject();
            rename.Request.ObjectId = m;
            rename.Request.Name = "Tally";
            _f.Run(rename);
            var modify = Cmd.ModifyObject();
            modify.Request.ObjectInfo.Id = m;
            modify.Request.ObjectInfo.Name = "Tally";
            modify.Request.ObjectInfo.Description = "counts";
            _f.Run(modify);

            var info = Cmd.GetObjectInfo();
            info.Request.ObjectId = m;
            var record = _f.Run(info).Response.ObjectRecord;
            // FolderId is a long?, so folder is boxed as long? to compare equal with the record's
            // boxed value.
            Assert.Equal(new object[] { "Tally", "counts", UserObjectType.Module, (long?)folder }, new object[] { record.Name, record.Description, record.ObjectType, record.FolderId });
            var names = Cmd.GetObjectNames();
            names.Request.ObjectId = m;
            Assert.Equal("Stock", _f.Run(names).Response.PackageName);

            var search = Cmd.SearchByName();
            // Lowercase "tal" finds "Tally", and "Tools" does not match, so the result is exactly
            // the one module.
            search.Request.SearchText = "tal";
            Assert.Equal(m, _f.Run(search).Response.Results.Single().ObjectId);
            var selection = Cmd.BuildSelectionList();
            // Selecting package p lists both modules as non-folder objects, including the one
            // inside "Tools", and lists the folder separately. Names are sorted because the order
            // is not part of the check.
            selection.Request.SelectedPackages.Add(p);
            var selected = _f.Run(selection).Response;
            Assert.Equal(new[] { "Other", "Tally" }, selected.NonFolderObjects.Select(o => o.ObjectName).OrderBy(n => n));
            Assert.Equal("Tools", selected.Folders.Single().ObjectName);

            // Moving the folder to package q carries the module along, which re-running info
            // confirms by its PackageId.
            var across = Cmd.MoveObject();
            across.Request.ObjectId = folder; // with the module inside
            across.Request.TargetType = ContainerType.Package;
            across.Request.TargetId = q;
            _f.Run(across);
            Assert.Equal(q, _f.Run(info).Response.ObjectRecord.PackageId);
            // The same drop command is run twice: the first succeeds and the second is refused.
            var dropOne = Cmd.DropObject();
            dropOne.Request.ObjectId = m;
            _f.Run(dropOne);
            _f.Refused(dropOne); // gone
            // Drops the remaining module and folder together with both packages. Each package's
            // result must report Deleted, with its ErrorMessage shown on failure.
            var dropMany = Cmd.DropObjects();
            dropMany.Request.Objects.AddRange(new[] { other, folder });
            dropMany.Request.Packages.AddRange(new[] { p, q });
            Assert.All(_f.Run(dropMany).Response.Packages.Values, r => Assert.True(r.Deleted, r.ErrorMessage));
            Assert.DoesNotContain(_f.Run(Cmd.ListPackages()).Response.Packages, x => x.Id == p || x.Id == q);
        }

        [Fact]
        public void PreferencesAreKeptPerUser()
        {
            // Writing the same preference type twice overwrites it, so the read returns 43 rather
            // than 42. ValueToLong turns the stored string into a number.
            var save = Cmd.WritePreference();
            save.Request.PreferenceType = UserPreferenceType.LastRunObjectId;
            save.Request.Value = "42";
            _f.Run(save);
            save.Request.Value = "43";
            _f.Run(save);
            var read = Cmd.ReadPreference();
            read.Request.Node = _f.Node;
            read.Request.PreferenceType = UserPreferenceType.LastRunObjectId;
            Assert.Equal(43, _f.Run(read).Response.ValueToLong);
        }
    }
}
