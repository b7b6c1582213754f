using System;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Compiling.Deployment.Common
{	
	/// <summary>
	/// An object that holds the image or icon itself, plus identifying information for it.
	/// </summary>
	[Serializable]
	public sealed class CompiledImage
	{
		/// <summary>
		/// The type of image.
		/// </summary>
		private CompiledImageType imageType;

		/// <summary>
		/// The image bytes.
		/// </summary>
		private byte[] imageData;

		/// <summary>
		/// The ETag.
		/// </summary>
		private string eTag;

		/// <summary>
		/// Gets the type of image.
		/// </summary>
		/// <value>The type of image.</value>
		public CompiledImageType ImageType { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.imageType; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.imageType = value; } }

		/// <summary>
		/// Gets the image data.
		/// </summary>
		/// <value>The image data.</value>
		public byte[] ImageData { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.imageData; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.imageData = value; } }

		/// <summary>
		/// Gets the ETag.
		/// </summary>
		/// <value>The ETag.</value>
		public string ETag { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.eTag; } [MethodImpl(MethodImplOptions.NoInlining)] set { this.eTag = value; } }

		/// <summary>
		/// Gets the content type.
		/// </summary>
		/// <returns>The content type.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetContentType()
		{
			// An unrecognised image type gives an empty string, not null.
			return GetContentType(this.ImageType);
		}

		/// <summary>
		/// Gets the content type.
		/// </summary>
		/// <param name="type">The type of image.</param>
		/// <returns>The content type.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetContentType(CompiledImageType type)
		{
			// These are the web content types sent with each image; an icon maps to image/x-icon
			// and vector art to image/svg+xml.
			switch (type)
			{
				case CompiledImageType.Bmp: return "image/bmp";
				case CompiledImageType.Gif: return "image/gif";
				case CompiledImageType.Ico: return "image/x-icon";
				case CompiledImageType.Jpeg: return "image/jpeg";
				case CompiledImageType.Png: return "image/png";
				case CompiledImageType.Svg: return "image/svg+xml";
				// Any type not listed above, including values outside the enum, falls through to
				// the empty string.
				default: return "";
			}
		}
	}
}
