using System;
using System.Collections.Generic;

namespace BelreTo.Data
{
	public class ImagesEventArgs : EventArgs
	{
		public ImagesEventArgs(List<IImageInfo> images)
		{
			Images = images;
		}

		public List<IImageInfo> Images { get; private set; }
	}

	public class ImageCountEventArgs : EventArgs
	{
		public ImageCountEventArgs(int imageCount)
		{
			ImageCount = imageCount;
		}

		public int ImageCount { get; private set; }
	}
}
