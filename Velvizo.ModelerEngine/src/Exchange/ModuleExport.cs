/*
 * Carries a module's object record and code text as a serializable unit and writes it into a
 * target solution. ConsolidateNew creates the module, adopts the returned id, then reuses
 * ConsolidateUpdate to send the code text in a ModifyModule command. ConsolidateUpdate alone
 * therefore expects Object.Id to already hold the target module's id.
 */
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Modules;
using Velvizo.ModelerEngine.Solution;

using System;
using System.Runtime.Serialization;

namespace Velvizo.ModelerEngine.Exchange
{
	[Serializable]
	[DataContract]
	sealed class
	ModuleExport : IObjectExport
	{
		public
		ModuleExport ( IConnection db, ObjectRecord record )
		{
			Object = record;
			Module = ModuleRecord.ReadFromSolution ( db, record.Id );
		}

		[DataMember]
		public ObjectRecord
		Object
		{
			get;
			set;
		}

		[DataMember]
		public ModuleRecord
		Module
		{
			get;
			set;
		}

		public string
		Key
		{
			get { return ObjectRecord.GetKey ( DevObjectType.Module, Object.Id ); }
		}

		public bool
		ConsolidateNew ( ImportContext context, out string error )
		{
			var cmd = context.Service.CommandFactory.CreateModule ();
			cmd.Request.ObjectInfo.CopyFrom ( Object );
			context.Service.ExecuteDebug ( cmd );
			error = cmd.Response.UserErrorMessage;
			// The id is stored before success is checked; on failure the create's error is
			// returned, and on success the update's error replaces it.
			Object.Id = cmd.Response.ModuleId;
			return cmd.Response.Success && ConsolidateUpdate ( context, out error );
		}

		public bool
		ConsolidateUpdate ( ImportContext context, out string error )
		{
			var cmd = context.Service.CommandFactory.ModifyModule ();
			// Only the module id and code text are sent; object info such as names is not part of
			// this modify.
			cmd.Request.ModuleId = Object.Id;
			cmd.Request.TextCode = Module.TextCode;
			context.Service.ExecuteDebug ( cmd );
			error = cmd.Response.UserErrorMessage;
			return cmd.Response.Success;
		}
	}
}
