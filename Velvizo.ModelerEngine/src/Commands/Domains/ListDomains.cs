/*
 * Lists every domain in the solution together with the name of its package. Execute opens the
 * solution and calls ExecuteValidated, which walks the Domain table joined to each domain's Object
 * record. ProcessRow turns each row into a DatatypeResultRow and runs a separate package-name
 * query for that row. After the walk, RowComparer sorts the results so that domains in
 * Request.CurrentPackageId come first. Within each group, rows are ordered case-insensitively by
 * "package / domain". Response.Success is set only after the listing returns.
 */
using System;
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.ModelerEngine.Common;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Domains
{
	/// <summary>
	/// Command to list the domains in a solution.
	/// </summary>
	public sealed class ListDomains : ICommand
	{
		private readonly Service _service;
		private readonly RequestInfo m_Request;
		private readonly ResponseInfo m_Response;

		public RequestInfo Request => m_Request;
		public ResponseInfo Response => m_Response;

		public IResponse GetResponse()
		{
			return Response;
		}

		internal ListDomains(Service service)
		{
			m_Request = new RequestInfo();
			m_Response = new ResponseInfo();
			_service = service;
		}

		public void Execute()
		{
			using (IConnection db = _service.OpenSolution())
			{
				ExecuteValidated(db);
				Response.Success = true;
			}
		}

		private void ExecuteValidated(IConnection db)
		{
			long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Domain);
			// InitializeCursor adds no condition, so the cursor visits every Domain row.
			using (ICursor cursor = db.CreateCursor(tableId, 0, 0))
			{
				InitializeCursor(cursor);
				while (cursor.Next())
				{
					ProcessRow(db, cursor);
				}
			}
			// Sorting waits until all rows are collected, because the comparer needs the caller's
			// current package id from Request.
			Response.Results.Sort(new RowComparer(Request.CurrentPackageId));
		}

		/// <summary>
		/// Populates the api key list of the cursor, required to process the request
		/// </summary>
		private static void InitializeCursor(ICursor cursor)
		{
			// Select Domains.ObjectId, Objects.Name, Objects.PackageId
			// From   Domains, Objects
			cursor.Specs.AddField(1);
			// The join to the Object record supplies the name and package id. Fields are numbered
			// for reading in the order they are added: the base field is position 1, then 5 and 3
			// on this view become positions 2 and 3.
			CursorView objectsView = cursor.Specs.BaseView.AddForeignKey(ApiKeys.DomainTable.ObjectId, 1);
			objectsView.AddField(5);
			objectsView.AddField(3);
			cursor.Open();
		}

		/// <summary>
		/// Adds one domain to the return set.
		/// </summary>
		private void ProcessRow(IConnection db, ICursor cursor)
		{
			// These read positions depend on the AddField order in InitializeCursor, so reordering
			// those calls shifts which value lands in which variable.
			int tempId = 0;
			cursor.Read(1, out tempId);
			string domainName = null;
			cursor.Read(2, out domainName);
			long packageId = 0;
			cursor.Read(3, out packageId);
			var row = new DatatypeResultRow
			{
				DomainId = tempId,
				DomainName = domainName,
				PackageId = packageId,
				PackageName = GetPackageName(db, packageId)
			};
			Response.Results.Add(row);
		}

		/// <summary>
		/// Gets the Package name, using the package id.
		/// </summary>
		public static string GetPackageName(IConnection db, long packageId)
		{
			long tableId = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Package);
			// Select Name
			// From   Packages
			// Where  Id = packageId
			string packageName = null;
			using (ICursor cursor = db.CreateCursor(tableId, 0, 1))
			{
				cursor.Specs.AddField(2);
				cursor.Specs.AddEqualCondition(1, packageId);
				cursor.Open();
				// A package id read from a domain row is expected to exist, so the lookup requires
				// a row before it reads the name.
				CommonTools.CursorNextRequired(cursor, "TNVD000", packageId);
				cursor.Read(1, out packageName);
				return packageName;
			}
		}

		public sealed class RequestInfo
		{
			public long CurrentPackageId { get; set; }
		}

		public sealed class ResponseInfo : IResponse
		{
			public bool Success { get; set; }
			public string UserErrorMessage { get; set; }
			public List<DatatypeResultRow> Results { get; private set; }

			public ResponseInfo()
			{
				Results = new List<DatatypeResultRow>();
			}
		}

		public sealed class DatatypeResultRow
		{
			public int DomainId { get; set; }
			public string DomainName { get; set; }
			public long PackageId { get; set; }
			public string PackageName { get; set; }

			/// <summary>
			/// A package Core holding domain Money gives "Core / Money", which is the key used for
			/// sorting and display.
			/// </summary>
			public string FullName => PackageName + " / " + DomainName;

			public int CompareTo(DatatypeResultRow other)
			{
				// Both names are lowercased so that case does not affect the order, and
				// string.CompareTo then compares them by culture.
				string myName = FullName.ToLower();
				string otherName = other.FullName.ToLower();
				return myName.CompareTo(otherName);
			}

			public override string ToString()
			{
				return FullName;
			}
		}

		public sealed class RowComparer : IComparer<DatatypeResultRow>
		{
			private readonly long _currentPackageId;

			public RowComparer(long packageId)
			{
				_currentPackageId = packageId;
			}

			/// <summary>
			/// With current package 5, a row in package 5 sorts before a row in package 7 and
			/// returns -1. Two rows in package 7 fall through to the name comparison.
			/// </summary>
			public int Compare(DatatypeResultRow x, DatatypeResultRow y)
			{
				if (x.PackageId == _currentPackageId && y.PackageId == _currentPackageId)
					return x.CompareTo(y);
				if (x.PackageId == _currentPackageId)
					return -1;
				if (y.PackageId == _currentPackageId)
					return 1;
				return x.CompareTo(y);
			}
		}
	}
}
