using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Velvizo.CommonUI;
using Velvizo.CommonUI.Reference;

namespace Velvizo.ModelerEngine.Code
{
	/// <summary>
	/// This singleton class stores the objects ("standard library") that compose our modeler's metadata language.
	/// There are two kinds of reference types for this language:
	/// 
	/// (1) Libraries - these are initially loaded with type reflection, 
	/// include predefined child elements such as colors, fonts, sizes, etc.
	/// and connect to elements (which are metamodels). When a metamodel
	/// is loaded into a library, it acts as a definition of that library.
	/// 
	/// (2) Elements - these are more abstract. They are directly loaded from the 
	/// standard library, and have a library member.
	/// </summary>
	internal sealed class StandardLibraryMetadata
	{
		public Dictionary<string, LibraryMetadata> Libraries { get; set; }
		public Dictionary<HtmlElementType, LibraryMetadata> Elements { get; set; }
		public const string ElementLibrary = "element";
		static StandardLibraryMetadata _instance;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static StandardLibraryMetadata GetInstance()
		{
			// The registry is built only on the first call; every later call returns the same
			// cached instance.
			if (_instance == null)
			{
				StandardLibraryInitializer initializer = new StandardLibraryInitializer();
				// Load builds the whole registry, so the first call costs more than the later
				// ones.
				_instance = initializer.Load();
			}
			return _instance;
		}
	}

	public sealed class TextColorPalette
	{
		private Dictionary<Velvizo.Execution.Lexing.TokenColorType, System.Drawing.Color> _palette;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public TextColorPalette()
		{
			this.InitializePalette();
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializePalette()
		{
			_palette = new Dictionary<Velvizo.Execution.Lexing.TokenColorType, System.Drawing.Color>();
			// Only these seven token types get an entry, so any other type added to the enum has
			// no color until it is listed here.
			_palette[Velvizo.Execution.Lexing.TokenColorType.Comments] = SolarizedColors.Base1;
			_palette[Velvizo.Execution.Lexing.TokenColorType.LiteralStrings] = SolarizedColors.Blue;
			_palette[Velvizo.Execution.Lexing.TokenColorType.LiteralNumbers] = SolarizedColors.Orange;
			_palette[Velvizo.Execution.Lexing.TokenColorType.Keywords] = SolarizedColors.Magenta;
			// RegularText, Objects and Identifiers all share the same base color, so they look alike in the
			// editor.
			_palette[Velvizo.Execution.Lexing.TokenColorType.RegularText] = SolarizedColors.Base00;
			_palette[Velvizo.Execution.Lexing.TokenColorType.Objects] = SolarizedColors.Base00;
			_palette[Velvizo.Execution.Lexing.TokenColorType.Identifiers] = SolarizedColors.Base00;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public System.Drawing.Color GetColor(Velvizo.Execution.Lexing.TokenColorType type)
		{
			// Throws KeyNotFoundException for a token type that has no entry in the palette.
			return _palette[type];
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public IReadOnlyDictionary<Velvizo.Execution.Lexing.TokenColorType, System.Drawing.Color> GetReadonlyDictionary()
		{
			// Returns the palette dictionary itself, so callers see the same entries this class
			// uses.
			return _palette;
		}
	}

}
