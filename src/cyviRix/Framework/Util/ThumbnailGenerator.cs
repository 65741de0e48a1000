/*
 * Scales an image so that its longer side is 96 pixels while keeping the aspect ratio, and can
 * report the scale factor that was applied.
 */
using System;
using System.Drawing;

namespace cyviRix.Framework.Util
{
    public static class ThumbnailGenerator
    {
        public const int thumbnailPixels = 96;

        /// <summary>
        /// GetThumbnailImage requires an abort callback; returning false never cancels.
        /// </summary>
        public static bool ThumbnailCallback()
        {
            return false;
        }

        public static Image CreateThumbnail(Image image)
        {
            return CreateThumbnail(image, out _);
        }

        public static Image CreateThumbnail(Image image, out float zoomFactor)
        {
            int thumbHeightInPixels = thumbnailPixels;
            int thumbWidthInPixels = thumbnailPixels;
            zoomFactor = 1;
            Image.GetThumbnailImageAbort callBack = new Image.GetThumbnailImageAbort(ThumbnailCallback);

            // Landscape and square images take this branch: 400x200 gives a 96x48 thumbnail with
            // zoomFactor 0.24. The next branch covers only portrait images, so exactly one of the
            // two runs. The int casts truncate the computed size.
            if (image.Width >= image.Height)
            {
                thumbWidthInPixels = thumbnailPixels;
                float imageHeightToWidthRatio = (float)image.Height / (float)image.Width;
                zoomFactor = (float)thumbnailPixels / (float)image.Width;
                thumbHeightInPixels = (int)(thumbWidthInPixels * imageHeightToWidthRatio);
            }

            if (image.Height > image.Width)
            {
                thumbHeightInPixels = thumbnailPixels;
                float imageWidthToHeightRatio = (float)image.Width / (float)image.Height;
                zoomFactor = (float)thumbnailPixels / (float)image.Height;
                thumbWidthInPixels = (int)(thumbHeightInPixels * imageWidthToHeightRatio);
            }

            return image.GetThumbnailImage(thumbWidthInPixels, thumbHeightInPixels, callBack, new IntPtr());
        }
    }
}
