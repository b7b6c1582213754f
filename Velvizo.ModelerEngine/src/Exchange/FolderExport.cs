/*
 * Wraps a folder object for export and import, and only the object record is serialized.
 * ConsolidateNew creates the folder through a create-folder command and takes the returned id.
 * ConsolidateUpdate issues no command and always reports success with an empty error.
 */
using System;
using System.Runtime.Serialization;
using Velvizo.ModelerEngine.Commands.Solution;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;

namespace Velvizo.ModelerEngine.Exchange
{
    [Serializable]
    [DataContract]
    internal sealed class FolderExport : IObjectExport
    {
        private ObjectRecord _object;
        public FolderExport(ObjectRecord record)
        {
            Object = record;
        }
        [DataMember]
        public ObjectRecord Object { get { return _object; } set { _object = value; } }
        public string Key
        {
            get { return ObjectRecord.GetKey(DevObjectType.Folder, Object.Id); }
        }
        public bool ConsolidateNew(ImportContext context, out string error)
        {
            var command = context.Service.CommandFactory.CreateFolder();
            command.Request.ObjectInfo.CopyFrom(Object);
            context.Service.ExecuteDebug(command);
            // Object.Id is replaced with the command's ObjectId whatever the outcome, so Key
            // reflects the new id afterwards.
            Object.Id = command.Response.ObjectId;
            error = command.Response.UserErrorMessage;
            return command.Response.Success;
        }
        public bool ConsolidateUpdate(ImportContext context, out string error)
        {
            // An existing folder needs no changes here, so updating never fails.
            error = "";
            return true;
        }
    }
}
