/*
 * Exports chosen solution objects to an XML file. Execute opens a solution connection and loads a
 * record for each requested id. It then exports each record into a package export keyed by package
 * name and serializes the whole packet to Request.Path. The fields _objects and _packet carry
 * state between these steps, so the steps must run in that order. Each object's folder chain is
 * exported before the object itself.
 */
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Exchange;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;
using Velvizo.Execution.Server.Front;
using Velvizo.Extensibility.Operation;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml;

namespace Velvizo.ModelerEngine.Commands.Solution
{
    public sealed class ExportObjects : ICommand
    {
        private readonly Service _service;

        private readonly RequestInfo _request;

        private readonly ResponseInfo _response;

        /// <summary>
        /// Records keyed by requested id. LoadObjectRecords fills this and BuildExportPacket reads
        /// it.
        /// </summary>
        private Dictionary<long, ObjectRecord> _objects;

        /// <summary>
        /// Packet built during one Execute. Packages are keyed by name, and objects by name within
        /// their package.
        /// </summary>
        private PacketExport _packet;

        public RequestInfo Request
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _request;
            }
        }

        public ResponseInfo Response
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _response;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IResponse GetResponse()
        {
            return Response;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ExportObjects(Service service)
        {
            _request = new RequestInfo();
            _response = new ResponseInfo();
            _service = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute()
        {
            using (IConnection connection = _service.OpenSolution())
            {
                LoadObjectRecords(connection);
                BuildExportPacket(connection);
                SaveExportPacket();
                // Reached only when load, build and save all finish. On an exception Success stays
                // false, and the using block still disposes the connection.
                Response.Success = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadObjectRecords(IConnection db)
        {
            // Dictionary.Add throws on a repeated id, so Request.Objects must not list an id
            // twice.
            _objects = new Dictionary<long, ObjectRecord>();
            foreach (long @object in Request.Objects)
            {
                ObjectRecord value = ObjectRecord.LoadFromSolution(db, @object);
                _objects.Add(@object, value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildExportPacket(IConnection db)
        {
            _packet = new PacketExport();
            foreach (ObjectRecord value in _objects.Values)
            {
                ExportObject(db, value);
            }
        }

        /// <summary>
        /// Example: a form sits in folder F, and neither is in the packet yet. ExportParentFolder
        /// exports F first, after F's own parent, and creates F's package if needed. Then the
        /// form's package is found or created and the form is added under its name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExportObject(IConnection db, ObjectRecord record)
        {
            ExportParentFolder(db, record);
            PackageExport package = GetPackage(db, record);
            IObjectExport export = Export(db, record);
            // The export is built before this check. If the name is already present, the new
            // export is dropped and the first one kept. This covers a requested object that was
            // already pulled in as another object's parent folder.
            if (!ObjectAlreadyExported(package, export))
            {
                package.Objects.Add(export.Object.Name, export);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ObjectAlreadyExported(PackageExport package, IObjectExport export)
        {
            return package.Objects.ContainsKey(export.Object.Name);
        }

        /// <summary>
        /// Recursion stops at an object with no FolderId or whose parent is already in the packet.
        /// A parent that loads as null is skipped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExportParentFolder(IConnection db, ObjectRecord record)
        {
            if (record.FolderId.HasValue)
            {
                long num = (int)record.FolderId.Value;
                ObjectRecord objectRecord = ObjectRecord.LoadFromSolution(db, num);
                if (objectRecord != null && !AlreadyExported(objectRecord.PackageName, objectRecord.Name))
                {
                    ExportObject(db, objectRecord);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AlreadyExported(string packageName, string objectName)
        {
            PackageExport value;
            return _packet.Packages.TryGetValue(packageName, out value) && value.Objects.ContainsKey(objectName);
        }

        /// <summary>
        /// Packages are created the first time one of their objects is exported. The lookup uses
        /// the record's PackageName, while a new entry is keyed by the loaded package's Name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PackageExport GetPackage(IConnection db, ObjectRecord record)
        {
            PackageExport value;
            if (_packet.Packages.TryGetValue(record.PackageName, out value))
            {
                return value;
            }
            return CreatePackageExport(db, record);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private PackageExport CreatePackageExport(IConnection db, ObjectRecord record)
        {
            PackageExport packageExport = new PackageExport(PackageRecord.ReadFromSolution(db, record.PackageId));
            _packet.Packages.Add(packageExport.Package.Name, packageExport);
            return packageExport;
        }

        /// <summary>
        /// Picks the export class by object type; only Folder is built without the connection. Any
        /// unlisted type reaches the default branch, which passes Table and the record's type to
        /// Cell.CheckExpectedValue before building a TableExport.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IObjectExport Export(IConnection db, ObjectRecord record)
        {
            switch (record.ObjectType)
            {
                case UserObjectType.Domain:
                    return new DomainExport(db, record);
                case UserObjectType.Folder:
                    return new FolderExport(record);
                case UserObjectType.Form:
                    return new FormExport(db, record);
                case UserObjectType.ImageLib:
                    return new ImageLibExport(db, record);
                case UserObjectType.Module:
                    return new ModuleExport(db, record);
                case UserObjectType.Style:
                    return new StyleExport(db, record);
                default:
                    Cell.CheckExpectedValue(UserObjectType.Table, record.ObjectType);
                    return new TableExport(db, record);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveExportPacket()
        {
            // DataContractSerializer writes the packet as indented XML to the file at
            // Request.Path, replacing any existing file there. The writer is flushed and closed
            // when the using block ends.
            DataContractSerializer serializer = new DataContractSerializer(typeof(PacketExport));
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true
            };
            using (XmlWriter xmlWriter = XmlWriter.Create(Request.Path, settings))
            {
                serializer.WriteObject(xmlWriter, _packet);
            }
        }

        public class RequestInfo
        {
            private List<long> _objects;

            private string _path;

            /// <summary>
            /// The constructor creates the list and the setter is private, so callers add ids to it
            /// instead of assigning a new list.
            /// </summary>
            public List<long> Objects
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return _objects;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                private set
                {
                    _objects = value;
                }
            }

            public string Path
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return _path;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    _path = value;
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public RequestInfo()
            {
                _objects = new List<long>();
            }
        }

        public class ResponseInfo : IResponse
        {
            private bool _success;

            private string _userErrorMessage;

            public bool Success
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return _success;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    _success = value;
                }
            }

            public string UserErrorMessage
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return _userErrorMessage;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    _userErrorMessage = value;
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public ResponseInfo()
            {
            }
        }
    }
}
