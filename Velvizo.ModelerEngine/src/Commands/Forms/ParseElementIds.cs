/*
 * Parses a form's body HTML into a virtual document and reports an element type for each key in
 * the document's map. The caller fills Request with the HTML, package id and form id, calls
 * Execute, then reads Response. Execute builds the document and CollectElements fills
 * Response.Elements. Success is set only after both steps finish, so a thrown exception leaves it
 * false.
 */
using Velvizo.CommonUI.Reference;
using Velvizo.Execution.Server.VirtualDom;
using Velvizo.ModelerEngine.Front;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.ModelerEngine.Commands.Forms
{
	/// <summary>
	/// Request and Response are created once in the constructor and exposed read-only, so callers
	/// set request fields on the existing object rather than replacing it.
	/// </summary>
	public sealed class ParseElementIds : ICommand
	{
		private readonly RequestInfo _request;

		private readonly ResponseInfo _response;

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
		internal ParseElementIds()
		{
			_request = new RequestInfo();
			_response = new ResponseInfo();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Execute()
		{
			VirtualDocument virtualDocument = new VirtualDocumentBuilder(Request.BodyOuterHtml, Request.PackageId, Request.FormId).Build();
			CollectElements(virtualDocument);
			Response.Success = true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CollectElements(VirtualDocument document)
		{
			// A fresh dictionary is made on every run, so entries from an earlier Execute are not
			// carried over.
			Response.Elements = new Dictionary<string, HtmlElementType>();
			HtmlElementType result = default;
			foreach (KeyValuePair<string, HashSet<VirtualElement>> value in document.Map)
			{
				string key = value.Key;
				HashSet<VirtualElement> value2 = value.Value;
				// Empty sets are skipped because GetFirst throws on them. Keys whose first element
				// yields no type through TryGetElementType are also left out, so Elements can have
				// fewer entries than Map has keys.
				if (value2.Count > 0 && GetFirst(value2).TryGetElementType(out result))
				{
					Response.Elements.Add(key, result);
				}
			}
		}

		/// <summary>
		/// Returns whatever the set's enumerator yields first. HashSet has no defined order, so
		/// when the set holds several elements, which one comes back is not fixed. An empty set
		/// throws ArgumentException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static T GetFirst<T>(HashSet<T> set)
		{
			foreach (T item in set)
			{
				return item;
			}
			throw new ArgumentException();
		}

		public class RequestInfo
		{
			private long _formId;

			private long _packageId;

			private string _bodyOuterHtml;

			public long FormId
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return _formId;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					_formId = value;
				}
			}

			public long PackageId
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return _packageId;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					_packageId = value;
				}
			}

			public string BodyOuterHtml
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return _bodyOuterHtml;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					_bodyOuterHtml = value;
				}
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			public RequestInfo()
			{
			}
		}

		public class ResponseInfo : IResponse
		{
			private bool _success;

			private string _userErrorMessage;

			private Dictionary<string, HtmlElementType> _elements;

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

			public Dictionary<string, HtmlElementType> Elements
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return _elements;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					_elements = value;
				}
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			public ResponseInfo()
			{
			}
		}
	}
}
