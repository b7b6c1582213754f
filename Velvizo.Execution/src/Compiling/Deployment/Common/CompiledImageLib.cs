using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Persistence;

namespace Velvizo.Execution.Compiling.Deployment.Common
{	
	/// <summary>
	/// Holds the runtime images.
	/// </summary>
	[Serializable]
	sealed public class CompiledImageLib : ICompiledObject
	{
		/// <summary>
		/// The images
		/// </summary>
		public Dictionary<string, CompiledImage> _images;

		/// <summary>
		/// The read-only dictionary of images.
		/// </summary>
		public IReadOnlyDictionary<string, CompiledImage> Images => this._images;

		/// <summary>
		/// Initializes a new instance of the <see cref="CompiledImageLib"/> class.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CompiledImageLib()
		{
			// Keys use the default string comparer, so names that differ only in case are separate
			// images.
			this._images = new Dictionary<string, CompiledImage>();
		}

		/// <summary>
		/// Adds an image.
		/// </summary>
		/// <param name="name">The image name.</param>
		/// <param name="image">The image.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddImage(string name, CompiledImage image)
		{
			// Dictionary.Add throws on a name that is already present, so each image name can be
			// added only once.
			this._images.Add(name, image);
		}

		/// <summary>
		/// Creates a bytecode representation of these images.
		/// </summary>
		/// <returns>The bytecode representation.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public byte[] ToBinary()
		{
			// The whole library, including every image's bytes, is written in one pass into a
			// single array.
			var writer = new BytecodeWriter<CompiledImageLib>(this);
			return writer.WriteToBinary();
		}
	}
}
