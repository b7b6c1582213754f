/*
 * Captures a form from a solution database (its object record, form record and style references)
 * as one serializable unit, and replays it into a target solution through service commands.
 * ConsolidateNew creates the form and, on success, writes the new id into Object before calling
 * ConsolidateUpdate, so the modify command targets the created form. ConsolidateUpdate first maps
 * each style reference to an id in the target by package and style name. It looks in the import
 * cache before the solution, and it stops with an error naming the first style that cannot be
 * found.
 */
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Commands.Forms;
using Velvizo.ModelerEngine.Forms;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using ObjectType = Velvizo.Execution.Server.Front.UserObjectType;

namespace Velvizo.ModelerEngine.Exchange
{
	[Serializable]
	[DataContract]
	sealed class
	FormExport : IObjectExport
	{
		public
		FormExport ( IConnection db, ObjectRecord record )
		{
			Object = record;

			var form = FormRecord.LoadFromSolution ( db, record.Id );
			Form = form;

			Styles = new List<FormStyleRecord> ();
			{
				// LoadStyles fills the list passed in, so Styles must be created before this call.
				LoadForm.LoadStyles ( db, record.Id, Styles );
			}
		}

		[DataMember]
		public ObjectRecord
		Object
		{
			get;
			set;
		}

		[DataMember]
		public FormRecord
		Form
		{
			get;
			set;
		}

		[DataMember]
		public List<FormStyleRecord>
		Styles
		{
			get;
			private set;
		}

		public string
		Key
		{
			// Built from the current Object.Id, so the key changes once ConsolidateNew stores the
			// target id.
			get { return ObjectRecord.GetKey ( DevObjectType.Form, Object.Id ); }
		}

		public bool
		ConsolidateNew ( ImportContext context, out string error )
		{
			var cmd = context.Service.CommandFactory.CreateForm ();
			cmd.Request.ObjectInfo.CopyFrom ( Object );
			context.Service.ExecuteDebug ( cmd );
			if ( cmd.Response.Success )
			{
				// The id from the create response replaces the source id, so the following modify
				// addresses the new form.
				Object.Id = cmd.Response.FormId;

				return ConsolidateUpdate ( context, out error );
			}
			else
			{
				error = cmd.Response.UserErrorMessage;

				return false;
			}
		}

		public bool
		ConsolidateUpdate ( ImportContext context, out string error )
		{
			List<long> styles;
			// Styles are resolved before any modify is sent; if one is missing, no ModifyForm runs
			// and error names that style.
			if ( ResolveStyles ( context, out styles, out error ) )
			{
				var cmd = context.Service.CommandFactory.ModifyForm ();
				cmd.Request.ObjectInfo.CopyFrom ( Object );
				cmd.Request.BodyOuterHtml = Form.BodyOuterHtml;
				cmd.Request.Code = Form.SourceCode;
				cmd.Request.Favicon = Form.Favicon;
				cmd.Request.Main = Form.Main;
				cmd.Request.Styles = styles;
				cmd.Request.Title = Form.Title;
				context.Service.ExecuteDebug ( cmd );
				// The response message is copied even on success, so callers get whatever text the
				// service returned.
				error = cmd.Response.UserErrorMessage;
				return cmd.Response.Success;
			}
			return false;
		}

		bool
		ResolveStyles ( ImportContext context, out List<long> styles, out string error )
		{
			styles = new List<long> ();
			using ( var db = context.Service.OpenSolution () )
			{
				foreach ( var style in Styles )
				{
					long styleId;
					// With the short-circuit ||, the solution is queried only on a cache miss.
					if ( FindStyleInCache ( context.Cache, style, out styleId )
						|| FindStyleInSolution ( db, style, out styleId ) )
					{
						styles.Add ( styleId );
					}
					else
					{
						// For example, package "Ui" and style "Main" give "The style Ui.Main was
						// not found."
						error = string.Format ( "The style {0}.{1} was not found.",
							style.StylePackageName, style.StyleName );
						return false;
					}
				}
				// An empty Styles list reaches here directly, giving an empty id list and success.
				error = "";
				return true;
			}
		}

		static bool
		FindStyleInCache ( ImportCache cache, FormStyleRecord style, out long styleId )
		{
			// The typed cache lookup rejects entries of another type and entries flagged with an
			// error.
			return cache.TryGetId ( style.StylePackageName, style.StyleName, 
				ObjectType.Style, out styleId );
		}

		static bool
		FindStyleInSolution ( IConnection db, FormStyleRecord style, out long styleId )
		{
			ObjectType type;
			// A name match counts only if the object found is a style; any other object kind with
			// the same names is treated as not found.
			return ObjectRecord.FindObjectId ( db, style.StylePackageName, style.StyleName,
				out styleId, out type )
				&& type == ObjectType.Style;
		}
	}
}
