/*
 * Reads one stored user preference for a given execution node and preference type from the
 * solution database, and returns it as a string. Callers fill Request.Node and
 * Request.PreferenceType, call Execute, then read Response directly or through GetResponse.
 * Execute keeps a solution connection open only for the lookup. ResponseInfo can also reinterpret
 * the stored string as a number through ValueToLong.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.ModelerEngine;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Transport;


namespace Velvizo.ModelerEngine.Commands.Solution
{
	public sealed class ReadPreference : ICommand
	{
		private readonly Service _service;

		private readonly ReadPreference.RequestInfo request;

		private readonly ReadPreference.ResponseInfo response;

		public ReadPreference.RequestInfo Request
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return request;
			}
		}

		public ReadPreference.ResponseInfo Response
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return response;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IResponse GetResponse()
		{
			return Response;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal ReadPreference(Service service)
		{
			request = new ReadPreference.RequestInfo();
			response = new ReadPreference.ResponseInfo();
			_service = service;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Execute()
		{
			using (IConnection iConnection = _service.OpenSolution())
			{
				// Success is set only after the lookup returns. If GetPreferenceValue throws,
				// Success keeps its default of false, and the using block still disposes the
				// connection.
				Response.Value = UserPreference.GetPreferenceValue(Request.Node, iConnection, Request.PreferenceType);
				Response.Success = true;
			}
		}

		public class RequestInfo
		{
			private Velvizo.Execution.Node.IExecutionNode node;

			private UserPreferenceType preferenceType;
			
			public Velvizo.Execution.Node.IExecutionNode Node
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return node;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					node = value;
				}
			}
			
			public UserPreferenceType PreferenceType
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return preferenceType;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					preferenceType = value;
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public RequestInfo()
			{
			}
		}

		/// <summary>
		/// Nothing in Execute sets UserErrorMessage, so it stays null for this command.
		/// </summary>
		public class ResponseInfo : IResponse
		{
			private string _value;

			private bool _success;

			private string _userErrorMessage;

			public string Value
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return _value;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					_value = value;
				}
			}
			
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

			/// <summary>
			/// Returns 0 whenever parsing fails, including when Value is null or empty. A missing
			/// preference and a stored "0" therefore look the same to callers.
			/// </summary>
			public long ValueToLong
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					long result;
					if (ReadNumber(out result))
					{
						return result;
					}
					return 0L;
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private bool ReadNumber(out long number)
			{
				// NumberStyles.Any with the invariant culture accepts surrounding whitespace, a
				// sign and comma group separators, so " 1,234 " yields 1234.
				return long.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out number);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public ResponseInfo()
			{
			}
		}
	}
}
