/*
 * Exposes a fixed palette of sixteen named colors as static System.Drawing.Color properties. Each
 * getter builds its value with Color.FromArgb(red, green, blue), which sets alpha to 255, so every
 * color is fully opaque. Nothing is cached: each read constructs a fresh struct value, and no
 * property depends on another. Eight Base tones step from dark to light, and eight accent hues
 * follow.
 */
using System.Runtime.CompilerServices;

namespace Velvizo.CommonUI
{
	public sealed class SolarizedColors
	{
		public static System.Drawing.Color Base03
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Base03 returns A=255, R=0, G=43, B=54. FromArgb throws if any component falls
				// outside 0 to 255, so edited values must stay in that range.
				return System.Drawing.Color.FromArgb(0, 43, 54);
			}
		}

		public static System.Drawing.Color Base02
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return System.Drawing.Color.FromArgb(7, 54, 66);
			}
		}

		public static System.Drawing.Color Base01
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return System.Drawing.Color.FromArgb(88, 110, 117);
			}
		}

		public static System.Drawing.Color Base00
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return System.Drawing.Color.FromArgb(101, 123, 131);
			}
		}

		public static System.Drawing.Color Base0
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return System.Drawing.Color.FromArgb(131, 148, 150);
			}
		}

		public static System.Drawing.Color Base1
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return System.Drawing.Color.FromArgb(147, 161, 161);
			}
		}

		public static System.Drawing.Color Base2
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return System.Drawing.Color.FromArgb(238, 232, 213);
			}
		}

		/// <summary>
		/// Base3 at (253, 246, 227) is the lightest Base tone. Every channel rises from Base03
		/// through Base3, for example red goes 0, 7, 88, 101, 131, 147, 238, 253.
		/// </summary>
		public static System.Drawing.Color Base3
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return System.Drawing.Color.FromArgb(253, 246, 227);
			}
		}

		/// <summary>
		/// The accent hues from here on are not part of the dark-to-light order of the Base tones;
		/// each is an independent RGB triple.
		/// </summary>
		public static System.Drawing.Color Yellow
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return System.Drawing.Color.FromArgb(181, 137, 0);
			}
		}

		public static System.Drawing.Color Orange
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return System.Drawing.Color.FromArgb(203, 75, 22);
			}
		}

		public static System.Drawing.Color Red
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return System.Drawing.Color.FromArgb(220, 50, 47);
			}
		}

		public static System.Drawing.Color Magenta
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return System.Drawing.Color.FromArgb(211, 54, 130);
			}
		}

		public static System.Drawing.Color Violet
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return System.Drawing.Color.FromArgb(108, 113, 196);
			}
		}

		public static System.Drawing.Color Blue
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return System.Drawing.Color.FromArgb(38, 139, 210);
			}
		}

		public static System.Drawing.Color Cyan
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return System.Drawing.Color.FromArgb(42, 161, 152);
			}
		}

		public static System.Drawing.Color Green
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return System.Drawing.Color.FromArgb(133, 153, 0);
			}
		}

		/// <summary>
		/// The class holds only static members, so an instance made through this public constructor
		/// carries no state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public SolarizedColors()
		{
		}
	}
}
