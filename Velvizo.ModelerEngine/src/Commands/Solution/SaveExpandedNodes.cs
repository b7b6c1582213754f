/*
 * Saves the expanded package ids, the expanded folder ids and a selection key as three user
 * preferences for the service's own node. Execute writes all three inside one transaction and sets
 * Success only after Commit returns. BuildPreference flattens each id set into a comma-separated
 * string, while the selection key is stored as given. ReadPreference reads such values back as
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;


namespace Velvizo.ModelerEngine.Commands.Solution
{
	public sealed class SaveExpandedNodes : ICommand
	{
		private readonly SaveExpandedNodes.RequestRecord _requestInfo;

		private readonly SaveExpandedNodes.ResponseRecord _responseRecord;

		private readonly Service _service;

		public SaveExpandedNodes.RequestRecord Request
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _requestInfo;
			}
		}
		
		public SaveExpandedNodes.ResponseRecord Response
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _responseRecord;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal SaveExpandedNodes(Service service)
		{
			_requestInfo = new SaveExpandedNodes.RequestRecord();
			_responseRecord = new SaveExpandedNodes.ResponseRecord();
			_service = service;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Execute()
		{
			using (IConnection iConnection = _service.OpenSolution())
			{
				using (ITransaction iTransaction = iConnection.BeginTransaction())
				{
					// The three saves share one transaction. A throw in any of them skips Commit,
					// and Success stays false.
					ExecuteSet(iTransaction, UserPreferenceType.ExpandedPackages, Request.ExpandedPackages);
					ExecuteSet(iTransaction, UserPreferenceType.ExpandedFolders, Request.ExpandedFolders);
					this.SavePreference(iTransaction, UserPreferenceType.SelectedNode, Request.SelectionKey);
					iTransaction.Commit();
					Response.Success = true;
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ExecuteSet(ITransaction tx, UserPreferenceType type, HashSet<Int64> set)
		{
			string value = BuildPreference(set);
			this.SavePreference(tx, type, value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string BuildPreference(HashSet<Int64> set)
		{
			// The flag puts a comma before every element except the first. For example, {12, 7,
			// 30} gives "12,7,30" in the set's enumeration order, which is not sorted. An empty
			// set gives "", and a null set throws when enumerated.
			StringBuilder stringBuilder = new StringBuilder();
			bool flag = true;
			foreach (Int64 num in set)
			{
				if (flag)
				{
					flag = false;
				}
				else
				{
					stringBuilder.Append(',');
				}
				// The invariant culture keeps the text free of culture-specific signs, so -5 is
				// always written as "-5".
				stringBuilder.Append(num.ToString(CultureInfo.InvariantCulture));
			}
			return stringBuilder.ToString();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SavePreference(ITransaction tx, UserPreferenceType type, string value)
		{
			UserPreference userPreference = new UserPreference()
			{
				Type = type,
				Value = value
			};
			// The preference is saved for _service.Node, whereas ReadPreference takes its node
			// from the request.
			userPreference.SaveToSolution(_service.Node, tx);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IResponse GetResponse()
		{
			return Response;
		}

		public sealed class RequestRecord
		{
			/// <summary>
			/// The constructor creates these public fields empty, so callers can add ids directly.
			/// Replacing one with null makes Execute throw.
			/// </summary>
			public HashSet<Int64> ExpandedPackages;

			public HashSet<Int64> ExpandedFolders;

			private string selectionKey;

			public string SelectionKey
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return selectionKey;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					selectionKey = value;
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public RequestRecord()
			{
				ExpandedPackages = new HashSet<Int64>();
				ExpandedFolders = new HashSet<Int64>();
			}
		}

		public sealed class ResponseRecord : IResponse
		{
			private bool success;
			
			public bool Success
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return success;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					success = value;
				}
			}

			private string userErrorMessage;
			
			public string UserErrorMessage
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return userErrorMessage;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					userErrorMessage = value;
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public ResponseRecord()
			{
			}
		}
	}
}
