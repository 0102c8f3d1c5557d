/*
 * Turns an encoded image stream into an app image, using SkiaSharp. LoadAsync calls Decode, which
 * builds a codec, decodes the pixels and, when the encoded origin is not TopLeft, redraws them
 * through OrientImage so the picture stands upright. LoadAsync can then shrink the bitmap to fit
 * the requested bounds before wrapping it in AppImage. At each step that makes a new bitmap, the
 * one it replaced is disposed, so only the last bitmap lives on, owned by AppImage. If decoding
 * fails, a null bitmap is wrapped and IsValid reports false.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using CYMENIA.Services;

namespace CYMENIA.Android.Services
{
    class AndroidAppImageService : IAppImageService
    {
        /// <summary>
        /// No awaited work happens here, since decoding, orienting and resizing all run on the
        /// calling thread. A stream that can't be decoded still gives an AppImage, just with no
        /// bitmap.
        /// </summary>
        public async Task<IAppImage> LoadAsync(Stream source, int? maxWidth, int? maxHeight)
        {
            var skBitmap = Decode(source);

            if (skBitmap != null)
            {
                // resize if requested
                if (maxWidth != null || maxHeight != null)
                {
                    int width = skBitmap.Width;
                    int height = skBitmap.Height;
                    int newWidth = width;
                    int newHeight = height;

                    // A missing bound falls back to the current size on that axis, so that axis
                    // never causes a downscale.
                    int tmpMaxWidth = maxWidth ?? width;
                    int tmpMaxHeight = maxHeight ?? height;

                    // Example: 4000x3000 with a 1000x1000 limit gives a scale of 0.25, so the size
                    // becomes 1000x750. The height check below then leaves it alone.
                    if (newWidth > tmpMaxWidth)
                    {
                        // downscale to fit width
                        double scale = (double)tmpMaxWidth / (double)newWidth;
                        newWidth = (int)((double)newWidth * scale);
                        newHeight = (int)((double)newHeight * scale);
                    }

                    // This compares the height as already scaled by the width step, so both limits
                    // hold at the end. The int casts truncate, so the aspect ratio is only kept
                    // approximately.
                    if (newHeight > tmpMaxHeight)
                    {
                        // downscale to fit height
                        double scale = (double)tmpMaxHeight / (double)newHeight;
                        newWidth = (int)((double)newWidth * scale);
                        newHeight = (int)((double)newHeight * scale);
                    }

                    // Resize returns a new bitmap, so the decoded one is disposed once copied.
                    var resized = skBitmap.Resize(new SKSizeI(newWidth, newHeight), SKFilterQuality.High);
                    skBitmap.Dispose();
                    skBitmap = resized;
                }
            }

            // A null bitmap is passed through as it is, and the result's IsValid is false.
            AppImage image = new(skBitmap);
            return await Task.FromResult(image);
        }

        /// <summary>
        /// The codec is disposed on return. The result is null when no codec can be created or when
        /// SKBitmap.Decode fails. Otherwise it is an upright bitmap that the caller owns.
        /// </summary>
        private SKBitmap Decode(Stream stream)
        {
            using var decoder = SKCodec.Create(stream);

            if (decoder == null)
            {
                // image can't be decoded
                return null;
            }

            var image = SKBitmap.Decode(decoder);

            if (image != null)
            {
                // get origin of encoded image (e.g. for images from camera)
                SKEncodedOrigin origin = decoder.EncodedOrigin;

                // orient image if required
                if (origin != SKEncodedOrigin.TopLeft)
                {
                    // OrientImage draws a new bitmap for each non-TopLeft origin, so the unrotated
                    // decode is disposed as soon as the oriented copy is returned.
                    using (image)
                    {
                        return OrientImage(image, origin);
                    }
                }
            }

            return image;
        }

        /// <summary>
        /// Each case draws the source onto a new canvas through a transform and returns that new
        /// bitmap. The quarter-turn cases swap width and height. Skia applies the transform given
        /// last to the drawn pixels first.
        /// </summary>
        private SKBitmap OrientImage(SKBitmap bitmap, SKEncodedOrigin origin)
        {
            switch (origin)
            {
                case SKEncodedOrigin.TopRight:
                    // flip image horizontal 
                    SKBitmap toptoright = new SKBitmap(bitmap.Width, bitmap.Height, false);
                    using (SKCanvas canvas = new SKCanvas(toptoright))
                    {
                        // Translating by the width and then scaling x by -1 maps x to width - x,
                        // which mirrors the image inside the same bounds.
                        canvas.Translate(toptoright.Width, 0);
                        canvas.Scale(-1, 1);
                        canvas.DrawBitmap(bitmap, 0, 0);
                    }
                    return toptoright;
                case SKEncodedOrigin.BottomRight:
                    // rotate 180 degrees
                    SKBitmap bottomtoright = new(bitmap.Width, bitmap.Height, false);
                    using (SKCanvas canvas = new SKCanvas(bottomtoright))
                    {
                        float px = bitmap.Width / 2f;
                        float py = bitmap.Height / 2f;

                        // A half turn about the centre maps (x, y) to (w - x, h - y).
                        canvas.RotateDegrees(180f, px, py);
                        canvas.DrawBitmap(bitmap, 0, 0);
                    }
                    return bottomtoright;
                case SKEncodedOrigin.BottomLeft:
                    // rotate 180 degrees and flip horizontal
                    SKBitmap temp = new(bitmap.Width, bitmap.Height, false);
                    using (SKCanvas canvas2 = new SKCanvas(temp))
                    {
                        float px = bitmap.Width / 2f;
                        float py = bitmap.Height / 2f;

                        // The half turn is applied first and then the mirror, so (x, y) goes to (w
                        // - x, h - y) and then to (x, h - y). The net effect is a vertical flip.
                        canvas2.Translate(temp.Width, 0);
                        canvas2.Scale(-1, 1);
                        canvas2.RotateDegrees(180f, px, py);
                        canvas2.DrawBitmap(bitmap, 0, 0);
                    }
                    return temp;
                case SKEncodedOrigin.LeftTop:
                    // rotate 90 degrees and flip horizontal

                    // rotate image
                    using (SKBitmap rotated = new(bitmap.Height, bitmap.Width, false))
                    {
                        using (SKCanvas c = new SKCanvas(rotated))
                        {
                            // Rotating by 90 maps (x, y) to (-y, x), and the translate shifts that
                            // to (H - y, x), where H is the source height. Example: in a 4x3
                            // source, the pixel at (0,0) lands at (3,0), the top-right corner of
                            // the 3x4 target.
                            c.Translate(rotated.Width, 0);
                            c.RotateDegrees(90);
                            c.DrawBitmap(bitmap, 0, 0);
                        }

                        // flip horizontal
                        SKBitmap flipped1 = new(rotated.Width, rotated.Height, false);
                        using (SKCanvas c = new SKCanvas(flipped1))
                        {
                            c.Translate(flipped1.Width, 0);
                            c.Scale(-1, 1);
                            c.DrawBitmap(rotated, 0, 0);
                        }

                        return flipped1;
                    }
                // Uses the same quarter-turn transform as the LeftTop case but without the mirror,
                // giving a clockwise quarter turn.
                case SKEncodedOrigin.RightTop:
                    // rotate 90 degrees
                    SKBitmap toptoleft = new(bitmap.Height, bitmap.Width, false);
                    using (SKCanvas canvas = new SKCanvas(toptoleft))
                    {
                        canvas.Translate(toptoleft.Width, 0);
                        canvas.RotateDegrees(90);
                        canvas.DrawBitmap(bitmap, 0, 0);
                    }
                    return toptoleft;
                case SKEncodedOrigin.RightBottom:
                    // rotate 270 degrees and flip horizontal

                    // rotate image
                    using (SKBitmap rotated2 = new(bitmap.Height, bitmap.Width, false))
                    {
                        using (SKCanvas c = new SKCanvas(rotated2))
                        {
                            // Rotating by 270 maps (x, y) to (y, -x), and translating down by the
                            // target height (the source width W) gives (y, W - x).
                            c.Translate(0, rotated2.Height);
                            c.RotateDegrees(270);
                            c.DrawBitmap(bitmap, 0, 0);
                        }

                        // flip horizontal
                        SKBitmap flipped2 = new(rotated2.Width, rotated2.Height, false);
                        using (SKCanvas c = new SKCanvas(flipped2))
                        {
                            c.Translate(flipped2.Width, 0);
                            c.Scale(-1, 1);
                            c.DrawBitmap(rotated2, 0, 0);
                        }

                        return flipped2;
                    }
                case SKEncodedOrigin.LeftBottom:
                    // rotate 270 degrees
                    SKBitmap bottomtoleft = new(bitmap.Height, bitmap.Width, false);
                    using (SKCanvas canvas = new SKCanvas(bottomtoleft))
                    {
                        canvas.Translate(0, bottomtoleft.Height);
                        canvas.RotateDegrees(270);
                        canvas.DrawBitmap(bitmap, 0, 0);
                    }
                    return bottomtoleft;
                // Any other origin returns the input bitmap itself, not a copy.
                default:
                    return bitmap;
            }
        }

        /// <summary>
        /// Holds the final bitmap and disposes it. Width and Height dereference the bitmap, so
        /// callers check IsValid first.
        /// </summary>
        public class AppImage : IAppImage
        {
            private SKBitmap _image;
            public AppImage(SKBitmap bitmap)
            {
                _image = bitmap;
            }
            public bool IsValid => _image != null;

            public int Width => _image.Width;

            public int Height => _image.Height;

            public Stream AsPngStream()
            {
                SKData qualityImageStream = _image.Encode(SKEncodedImageFormat.Png, 100);
                // Returns a stream over the PNG bytes encoded above.
                return qualityImageStream.AsStream();
            }

            public void Dispose()
            {
                _image?.Dispose();
            }
        }
    }
}
