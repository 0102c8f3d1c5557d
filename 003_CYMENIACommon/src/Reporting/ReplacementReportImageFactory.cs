/*
 * Lets callers override individual report images with their own streams and falls back to the
 * default embedded images for any type with no readable replacement. The factory takes ownership
 * of each stream it is given and disposes it when that stream is replaced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CYMENIA.PDF;

namespace CYMENIA.Common.Reporting
{
	public class ReplacementReportImageFactory : DefaultReportImageFactory
	{
		private Dictionary<ReportImageType, Stream> _imageCache;

		public ReplacementReportImageFactory()
		{
			_imageCache = new Dictionary<ReportImageType, Stream>();
		}
		/// <summary>
		/// Passing null clears an override in effect, because Create falls back to the default
		/// image when the cached stream is null.
		/// </summary>
		public void ReplaceImage(ReportImageType type, Stream stream)
		{
			if(_imageCache.ContainsKey(type))
			{
				var old = _imageCache[type];
				_imageCache[type] = null;
				if(old != null)
				{
					old.Dispose();
				}
			}
			_imageCache[type] = stream;
		}
		public override IPdfImage Create(
			IPdfFactory factory,
			ReportImageType type)
		{
			if (_imageCache.ContainsKey(type))
			{
				var stream = _imageCache[type];
				if(stream != null && stream.CanRead)
				{
					// The stream is rewound because an earlier Create call copied it and left its
					// position at the end.
					if(stream.Position != 0)
					{
						stream.Position = 0;
					}
					// The whole stream is copied into a fresh MemoryStream on every call. This
					// keeps the cached stream reusable for later reports and gives the PDF factory
					// its own copy positioned at the start.
					var streamCopy = new MemoryStream();
					stream.CopyTo(streamCopy);
					streamCopy.Position = 0;
					return factory.CreateImageFromStream(type.ToString(), streamCopy);
				}
			}

			return base.Create(factory, type);
		}
	}
}
