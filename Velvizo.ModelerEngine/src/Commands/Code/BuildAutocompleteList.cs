/*
 * Builds the autocomplete suggestions for the word at the caret in a source text. Execute opens
 * one solution connection, extracts the word around Request.SelectionStart, and counts its
 * periods. A leading "$$" routes to package and object lookups by package name. A single "$"
 * routes to the request's own package or to standard-library extras. Any other word goes to a
 * local builder. All results are appended to Response.List, together with the start offsets of the
 * current word and of its last dot-free segment.
 */
using System;
using System.Collections.Generic;
using Velvizo.CommonUI.Reference;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;
using Velvizo.Execution.Compiling.Deployment.Common;
using Velvizo.ModelerEngine.Code;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Code
{
	public sealed class BuildAutocompleteList : ICommand
	{
		private readonly Service _service;

		public BuildAutocompleteList.RequestInfo Request { get; }
		public BuildAutocompleteList.ResponseInfo Response { get; }
		public IResponse GetResponse() => this.Response;

		internal BuildAutocompleteList(Service service)
		{
			Request = new BuildAutocompleteList.RequestInfo();
			Response = new BuildAutocompleteList.ResponseInfo();
			_service = service;
		}

		/// <summary>
		/// Success is set only after BuildList returns, so an exception leaves it false; the using
		/// block disposes the connection either way.
		/// </summary>
		public void Execute()
		{
			using (var db = _service.OpenSolution())
			{
				BuildList(db);
				Response.Success = true;
			}
		}

		private void BuildList(IConnection db)
		{
			InitializeBuildList(out string word, out int periods);

			// The "$$" test must come first because any "$$" word also passes the single-"$" test.
			if (IsGlobalIdentifier(word))
				BuildGlobalList(db, word, periods);

			else if (IsPackageIdentifier(word))
				BuildPackageList(db, word, periods);

			else
				BuildLocalList(db, word);
		}

		private void InitializeBuildList(out string word, out int periods)
		{
			word = GetCurrentWord();
			periods = CountPeriods(word);
			// Segment characters exclude '.', so for "$$pkg.Obj" the segment starts at 'O', after
			// the last period.
			Response.CurrentSegmentStart = GetStartCurrentSegment(Request.SelectionStart, Request.Source);
		}

		/// <summary>
		/// For "$$" words, 0 periods lists every package, 1 lists one package's contents, and 2
		/// lists an object's members; 3 or more periods add nothing.
		/// </summary>
		private void BuildGlobalList(IConnection db, string word, int periods)
		{
			if (periods == 0)
				ScopeGlobalRoot();

			else if (periods == 1)
				ScopeGlobalPackage(word);

			else if (periods == 2)
				ScopeGlobalObject(db, word);
		}

		private void BuildPackageList(IConnection db, string word, int periods)
		{
			// With no period, a lone "$" entry is offered alongside the package contents, so the
			// user can continue to a "$$" global reference.
			if (periods == 0)
			{
				AddSecondDollar();
				ScopePackageRoot();
			}
			else if (periods == 1)
				ScopePackageObject(db, word);

			else if (periods >= 2)
				ScopeStandardLibraryExtraPiece(word);
		}

		/// <summary>
		/// Opens its own connection and adds every package in the package table as "$name", reading
		/// field 2, the field GetPackageId matches against the package name.
		/// </summary>
		private void ScopeGlobalRoot()
		{
			var tPackage = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Package);

			using (var db = _service.OpenSolution())
			using (var c = db.CreateCursor(tPackage, 1, 0))
			{
				c.Specs.AddField(2);
				c.Open();

				while (c.Next())
				{
					c.Read(1, out string name);
					Response.List.Add(new AutocompleteEntry("$" + name, AutocompleteEntryType.Package));
				}
			}
		}

		private void AddSecondDollar()
		{
			Response.List.Add(new AutocompleteEntry("$", AutocompleteEntryType.DollarSymbol));
		}

		private void ScopeGlobalPackage(string word)
		{
			if (Descriptor.TryParsePartial(word, out Descriptor d) && GetPackageId(_service, d.PackageName, out long packageId))
				LoadPackageContents(packageId, "");
		}

		private void LoadPackageContents(long packageId, string prefix)
		{
			var populator = new PackageAutocompleteBuilder(_service, Response);

			populator.Populate(packageId, prefix);
		}

		/// <summary>
		/// Maps the server's user object kinds onto autocomplete entry types; any kind not listed
		/// here becomes None.
		/// </summary>
		public static AutocompleteEntryType GetEntryType(Velvizo.Execution.Server.Front.UserObjectType type)
		{
			switch (type)
			{
				case Velvizo.Execution.Server.Front.UserObjectType.Form:
					return AutocompleteEntryType.Form;
				
				case Velvizo.Execution.Server.Front.UserObjectType.ImageLib:
					return AutocompleteEntryType.ImageLib;
				
				case Velvizo.Execution.Server.Front.UserObjectType.Module:
					return AutocompleteEntryType.Module;
				
				case Velvizo.Execution.Server.Front.UserObjectType.Style:
					return AutocompleteEntryType.Style;
				
				case Velvizo.Execution.Server.Front.UserObjectType.Table:
					return AutocompleteEntryType.Table;
				
				default:
					return AutocompleteEntryType.None;
			}
		}

		/// <summary>
		/// Nothing is added when the descriptor cannot be parsed or no package has the parsed name.
		/// </summary>
		private void ScopeGlobalObject(IConnection db, string word)
		{
			if (Descriptor.TryParsePartial(word, out Descriptor d) && GetPackageId(_service, d.PackageName, out long packageId))
				this.BuildObjectList(db, d, packageId);
		}

		private void ScopePackageObject(IConnection db, string word)
		{
			if (Descriptor.TryParsePartial(word, out Descriptor d))
				this.BuildObjectList(db, d, Request.PackageId);
		}

		private void ScopeStandardLibraryExtraPiece(string word)
		{
			if (Descriptor.TryParsePartial(word, out Descriptor d))
				this.BuildStandardLibraryExtras(d);
		}

		private void BuildObjectList(IConnection db, Descriptor descriptor, long packageId)
		{
			var builder = new ObjectAutocompleteBuilder(_service, Request, Response);

			builder.Build(db, descriptor, packageId);
		}

		private void BuildStandardLibraryExtras(Descriptor descriptor)
		{
			var builder = new StandardLibraryBuilder(descriptor);

			builder.Build(Response.List);
		}

		private void ScopePackageRoot()
		{
			this.LoadPackageContents(Request.PackageId, "std.");
		}

		private void BuildLocalList(IConnection db, string word)
		{
			var builder = new LocalAutocompleteBuilder(new LocalAutocompleteBuilder.Parameters()
			{
				Service = _service,
				Results = Response.List,
				IsForm = Request.IsForm,
				Elements = Request.ElementIds,
				ModuleId = Request.ModuleId,
				PackageId = Request.PackageId,
				ModuleName = Request.ModuleName,
				Source = Request.Source,
				SelectionStart = Request.SelectionStart,
				Word = word
			});

			builder.Build(db);
		}
		/// <summary>
		/// Looks up the first package row whose field 2 equals packageName and returns its field 1;
		/// on no match it returns false with packageId set to 0.
		/// </summary>
		internal static bool GetPackageId(Service service, string packageName,
			out long packageId)
		{
			long tPackage = SolutionDbBuilder.GetTableId(SolutionDbBuilder.TablesEnum.Package);

			using (var db = service.OpenSolution())
			using (var c = db.CreateCursor(tPackage, 1, 1))
			{
				c.Specs.AddField(1);
				c.Specs.AddEqualCondition(2, packageName);
				c.Open();

				if (c.Next())
				{
					c.Read(1, out packageId);
					return true;
				}

				packageId = 0;
				return false;
			}
		}

		private static bool IsGlobalIdentifier(string word)
		{
			return word.Length >= 2 && word[0] == '$' && word[1] == '$';
		}

		private static bool IsPackageIdentifier(string word)
		{
			return word.Length >= 1 && word[0] == '$';
		}

		/// <summary>
		/// Combines the backward scan for the start with the forward scan for the end; for "x =
		/// $$pkg.Obj" with the caret at 13, start is 4 and end is 12, giving the 9-character word
		/// "$$pkg.Obj".
		/// </summary>
		private string GetCurrentWord()
		{
			Response.CurrentWordStart = GetStartCurrentWord(Request.SelectionStart, Request.Source);

			int end = GetEndCurrentWord();
			int length = end - Response.CurrentWordStart + 1;
			return Request.Source.Substring(Response.CurrentWordStart, length);
		}
		/// <summary>
		/// Scans left from the character before the caret and stops after the first non-word
		/// character; the scan never goes more than MaxLenSegment characters back, returning that
		/// bound if no stop is found.
		/// </summary>
		internal static int GetStartCurrentWord(int selectionStart, string source)
		{
			int minimum = Math.Max(0, selectionStart - MaxLenSegment);
			string source_ = source;

			for(int i = selectionStart - 1; i >= minimum; i--)
			{
				if (!IsWordCharacter(source_[i]))
					return i + 1;
			}

			return minimum;
		}

		internal static int GetStartCurrentSegment(int selectionStart, string source)
		{
			int minimum = Math.Max(0, selectionStart - MaxLenSegment);
			string source_ = source;

			for (int i = selectionStart - 1; i >= minimum; i--)
			{
				if (!IsSegmentCharacter(source_[i]))
					return i + 1;
			}

			return minimum;
		}

		/// <summary>
		/// Returns the index just before the first non-word character at or after the caret,
		/// looking no further than MaxLenSegment characters. When the loop finds none, including
		/// when the caret is at or past the last character, the word ends at the caret.
		/// </summary>
		private int GetEndCurrentWord()
		{
			int maximum = Math.Min(Request.SelectionStart + MaxLenSegment,
				Request.Source.Length - 1);

			string source = Request.Source;

			for (int i = Request.SelectionStart; i < maximum; i++)
			{
				if (!IsWordCharacter(source[i]))
					return i - 1;
			}

			return Request.SelectionStart - 1;
		}

		private static bool IsWordCharacter(char c)
		{
			return IsSegmentCharacter(c) || c == '.';
		}

		/// <summary>
		/// Word characters are segment characters plus '.', so a word spans a dotted path while a
		/// segment is one part of it.
		/// </summary>
		private static bool IsSegmentCharacter(char c)
		{
			return Identifiers.IsLetterOrDigit(c) || c == '$';
		}

		/// <summary>
		/// The period count selects the lookup depth in the global and package branches.
		/// </summary>
		private static int CountPeriods(string word)
		{
			int count = 0;

			for (int i = 0; i < word.Length; i++)
			{
				if (word[i] == '.')
					count++;
			}

			return count;
		}

		public class RequestInfo
		{
			public long ModuleId { get; set; }
			public long PackageId { get; set; }
			public string ModuleName { get; set; }
			public string Source { get; set; }
			public int SelectionStart { get; set; }
			public bool IsForm { get; set; }
			public Dictionary<string, HtmlElementType> ElementIds { get; set; }
		}

		public class ResponseInfo : IResponse
		{
			public List<AutocompleteEntry> List { get; private set; }
			public int CurrentWordStart { get; set; }
			public int CurrentSegmentStart { get; set; }
			public bool Success { get; set; }
			public string UserErrorMessage { get; set; }
			
			public ResponseInfo()
			{
				List = new List<AutocompleteEntry>();
			}
		}

		/// <summary>
		/// Limits every scan around the caret to 100 characters in each direction.
		/// </summary>
		public const int MaxLenSegment = 100;
	}
}
