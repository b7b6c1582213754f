/*
 * Turns a textual image descriptor into a package id, an image-library id and an image number by
 * querying the solution database. Execute opens a solution connection and chains parsing, package
 * lookup, library lookup and image lookup with &&. The first failure stops the chain, and its
 * message becomes the user error. Parsing sets the shared _descriptor field, and each lookup
 * writes Response fields that the next one uses as query keys: PackageId, then ImageLibId. When at
 * least the library was found, a normalized package/module@image form of the descriptor is also
 * produced.
 */
using System;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Images
{
    //************************************************************

    public sealed class ResolveImageDescriptor : ICommand
    {
        //============================================================

        public class RequestInfo
        {
            /// <summary>
            /// Used as the package when the descriptor names none, that is, for the two-part local
            /// form.
            /// </summary>
            public long CurrentPackageId { get; set; }
            /// <summary>
            /// Accepted forms are "Module/Image" and "home/Package/Module/Image", with '-' usable
            /// in place of any '/'.
            /// </summary>
            public string Descriptor { get; set; }
        }

        //============================================================

        public class ResponseInfo : IResponse
        {
            public long PackageId { get; set; }
            public long ImageLibId { get; set; }
            public int ImageNbr { get; set; }
            public string PackageName { get; set; }

            public string FullDescriptor { get; set; }
            public bool Success { get; set; }
            public string UserErrorMessage { get; set; }

            /// <summary>
            /// Set as soon as the library row is found, so it can be true while Success is false
            /// because only the image was unknown.
            /// </summary>
            public bool LibraryFound { get; set; }
        }

        //============================================================

        private readonly Service _service;
        private readonly RequestInfo _request;
        private readonly ResponseInfo _response;

        //============================================================

        public RequestInfo Request { get => _request; }
        public ResponseInfo Response { get => _response; }

        //------------------------------------------------------------

        public IResponse GetResponse() { return Response; }

        //============================================================

        Descriptor _descriptor;

        //============================================================

        internal ResolveImageDescriptor(Service service)
        {
            // Request and response objects are created once per command, and callers fill Request
            // before calling Execute.
            _request = new RequestInfo();
            _response = new ResponseInfo();

            _service = service;
        }

        //============================================================

        public void Execute()
        {
            using (var connection = _service.OpenSolution())
            {
                // Each step runs only if the previous one succeeded, and error always holds the
                // message of the last step that ran, which is empty on full success.
                Response.Success
                    = ParseDescriptor(Request.Descriptor, out _descriptor, out string error)
                        && ReadPackage(connection, out error)
                        && ReadImageLib(connection, out error)
                        && ReadImageHeader(connection, out error);
                Response.UserErrorMessage = error;

                // For example, "Icons-save" in a current package named "Core" yields
                // "Core/Icons@save". If parsing fails, both flags stay false, so the null
                // _descriptor is never read here.
                if (Response.Success || Response.LibraryFound)
                {
                    Response.FullDescriptor
                        = Response.PackageName + "/"
                            + _descriptor.ModuleName + "@"
                            + _descriptor.Tail;
                }
            }
        }

        //============================================================

        internal static bool ParseDescriptor(string source, out Descriptor descriptor, out string error)
        {
            // The local form is tried first. A two-part split can never also match the four-part
            // external form, so the order does not change the outcome.
            var names = SplitImageNames(source);

            if (ParseLocalDescriptor(names, out descriptor))
            {
                error = "";
                return true;
            }

            if (ParseExternalDescriptor(names, out descriptor))
            {
                error = "";
                return true;
            }

            error = "Not a valid image library descriptor";
            return false;
        }

        //------------------------------------------------------------

        private static string[] SplitImageNames(string source)
        {
            // "home-Core-Icons-save" and "home/Core/Icons/save" split identically into four parts.
            // A null source throws here.
            return source.Replace('-', '/').Split('/');
        }

        //------------------------------------------------------------

        private static bool ParseLocalDescriptor(string[] names, out Descriptor descriptor)
        {
            if (IsValidLocalDescriptor(names))
            {
                descriptor = new Descriptor
                {
                    PackageName = null,
                    ModuleName = names[0],
                    Tail = names[1]
                };

                return true;
            }

            descriptor = null;
            return false;
        }

        //------------------------------------------------------------

        private static bool IsValidLocalDescriptor(string[] names)
        {
            // Exactly two parts are required, each accepted by Identifiers.IsValidName, so
            // "Icons/save/extra" is rejected.
            return names.Length == 2
                    && Identifiers.IsValidName(names[0])
                    && Identifiers.IsValidName(names[1]);
        }

        //------------------------------------------------------------

        private static bool ParseExternalDescriptor(string[] names, out Descriptor descriptor)
        {
            if (IsValidExternalDescriptor(names))
            {
                descriptor = new Descriptor
                {
                    PackageName = names[1],
                    ModuleName = names[2],
                    Tail = names[3]
                };

                return true;
            }

            descriptor = null;
            return false;
        }

        //------------------------------------------------------------

        private static bool IsValidExternalDescriptor(string[] names)
        {
            // The first part must be the literal "home" and is otherwise discarded. The other
            // three parts become package, module and image name.
            return names.Length == 4
                    && names[0] == "home"
                    && Identifiers.IsValidName(names[1])
                    && Identifiers.IsValidName(names[2])
                    && Identifiers.IsValidName(names[3]);
        }

        //============================================================

        private bool ReadPackage(IConnection db, out string error)
        {
            // A local descriptor resolves to the current package, and that package's name is
            // looked up only so FullDescriptor can be built.
            if (string.IsNullOrEmpty(_descriptor.PackageName))
            {
                Response.PackageId = Request.CurrentPackageId;
                Response.PackageName = GetPackageName(db, Response.PackageId);
                error = "";
                return true;
            }
            else
            {
                // The name is copied before the lookup, so FullDescriptor uses the typed package
                // name.
                Response.PackageName = _descriptor.PackageName;
                return ReadPackageDatabase(db, out error);
            }
        }

        //------------------------------------------------------------

        private string GetPackageName(IConnection db, long packageId)
        {
            var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Package);
            using (var cu = db.CreateCursor(tableId, 0, 1))
            {
                cu.Specs.AddFieldRange(1, 2);
                cu.Specs.AddField(1);
                // The row is selected by field 1 equal to the package id, and field 2 is read as
                // the name.
                cu.Specs.AddEqualCondition(1, packageId);
                cu.Open();

                // A missing row for the current package is treated as a database inconsistency
                // rather than as a user error message.
                CommonTools.CursorNextRequired(cu, "Inconsistent Database", packageId);

                string value = null;
                cu.Read(2, out value);
                return value;
            }
        }

        //------------------------------------------------------------

        private bool ReadPackageDatabase(IConnection db, out string error)
        {
            var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Package);
            using (var cu = db.CreateCursor(tableId, 1, 1))
            {
                cu.Specs.AddFieldRange(1, 2);
                // The package is searched by name in field 2, and on a match field 1 supplies the
                // id.
                cu.Specs.AddEqualCondition(2, _descriptor.PackageName);
                cu.Open();
                if (cu.Next())
                {
                    long value = 0;
                    cu.Read(1, out value);
                    Response.PackageId = value;
                    error = "";
                    return true;
                }

                // An unknown package ends the chain before the library lookup, so LibraryFound
                // stays false and no FullDescriptor is built.
                error = "Unknown package '" + _descriptor.PackageName + "'";
                return false;
            }
        }

        //============================================================

        private bool ReadImageLib(IConnection db, out string error)
        {
            var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Object);
            using (var cu = db.CreateCursor(tableId, 3, 1))
            {
                cu.Specs.AddField(1);
                // The library must belong to the resolved package, carry the module name and be of
                // the image-library object type. A module of another type does not match.
                cu.Specs.AddEqualCondition(3, Response.PackageId);
                cu.Specs.AddEqualCondition(5, _descriptor.ModuleName);
                cu.Specs.AddEqualCondition(2, (int)Velvizo.Execution.Server.Front.UserObjectType.ImageLib);
                cu.Open();
                if (cu.Next())
                {
                    long value = 0;
                    cu.Read(1, out value);
                    // ImageLibId becomes the key for the image lookup that follows.
                    Response.ImageLibId = value;
                    Response.LibraryFound = true;

                    error = "";
                    return true;
                }

                // When this fails, LibraryFound stays false, which suppresses FullDescriptor.
                error = "Unknown library name '" + _descriptor.ModuleName + "'";
                return false;
            }
        }

        //------------------------------------------------------------

        private bool ReadImageHeader(IConnection db, out string error)
        {
            var tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.ImageItem);
            using (var cu = db.CreateCursor(tableId, 1, 1))
            {
                cu.Specs.AddFieldRange(1, 3);
                // The image is searched by tail name within the found library only, and field 2 of
                // the matching row is read as the image number.
                cu.Specs.AddEqualCondition(1, Response.ImageLibId);
                cu.Specs.AddEqualCondition(3, _descriptor.Tail);
                cu.Open();

                if (cu.Next())
                {
                    int value = 0;
                    cu.Read(2, out value);
                    Response.ImageNbr = value;

                    error = "";
                    return true;
                }

                // This failure still leaves LibraryFound true, so Execute builds FullDescriptor
                // while Success is false.
                error = "Unknown image name '" + _descriptor.Tail + "'";
                return false;
            }
        }
    }

    //************************************************************
}
