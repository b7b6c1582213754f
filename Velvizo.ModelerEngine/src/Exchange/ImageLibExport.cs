/*
 * Carries an image library with its image binaries as a serializable unit and writes it into a
 * target solution. ConsolidateNew creates the library, stores the returned id in Object, then
 * inserts every image from Tree in a single ModifyImageLib command. ConsolidateUpdate builds that
 * same insert command but first adds a delete for each image currently in the target library, so
 * one command replaces the library's images.
 */
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Commands.Images;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Images;
using Velvizo.ModelerEngine.Solution;

using System;
using System.Runtime.Serialization;

namespace Velvizo.ModelerEngine.Exchange
{
	[Serializable]
	[DataContract]
	sealed class
	ImageLibExport : IObjectExport
	{
		public
		ImageLibExport ( IConnection db, ObjectRecord record )
		{
			Object = record;
			Tree = ImageLibTree.LoadImageWithBinaries ( db, record.Id );
		}

		[DataMember]
		public ObjectRecord
		Object
		{
			get;
			set;
		}

		[DataMember]
		public ImageLibTree
		Tree
		{
			get;
			set;
		}

		public string
		Key
		{
			get { return ObjectRecord.GetKey ( DevObjectType.ImageLib, Object.Id ); }
		}

		public bool
		ConsolidateNew ( ImportContext context, out string error )
		{
			var cmd = context.Service.CommandFactory.CreateImageLib ();
			cmd.Request.ObjectInfo.CopyFrom ( Object );
			context.Service.ExecuteDebug ( cmd );
			// Id and error are set even when creation fails; images are inserted only on success,
			// and then the insert's error replaces this one.
			Object.Id = cmd.Response.ImageLibId;
			error = cmd.Response.UserErrorMessage;
			return cmd.Response.Success && InsertImages ( context.Service, out error );
		}

		bool
		InsertImages ( Service service, out string error )
		{
			var cmd = BuildCommand ( service );
			return RunCommand ( service, cmd, out error );
		}

		static bool
		RunCommand ( Service service, ModifyImageLib cmd, out string error )
		{
			service.ExecuteDebug ( cmd );
			error = cmd.Response.UserErrorMessage;
			return cmd.Response.Success;
		}

		ModifyImageLib
		BuildCommand ( Service service )
		{
			var cmd = service.CommandFactory.ModifyImageLib ();
			cmd.Request.ImageLibId = Object.Id;
			// Every image in the tree is added, so an empty tree sends a modify with nothing to
			// insert.
			foreach ( var image in Tree.Images.Values )
			{
				cmd.Request.Insert.Add ( image );
			}
			return cmd;
		}

		public bool
		ConsolidateUpdate ( ImportContext context, out string error )
		{
			var cmd = BuildCommand ( context.Service );
			ReplacePreviousImages ( context.Db, cmd );
			return RunCommand ( context.Service, cmd, out error );
		}

		void
		ReplacePreviousImages ( IConnection db, ModifyImageLib cmd )
		{
			// Only the image ids, the dictionary keys, are needed for deletes, so binaries are not
			// loaded.
			var prevTree = ImageLibTree.LoadImageWithoutBinaries ( db, Object.Id );
			foreach ( var imageId in prevTree.Images.Keys )
			{
				cmd.Request.Delete.Add ( imageId );
			}
		}
	}
}
