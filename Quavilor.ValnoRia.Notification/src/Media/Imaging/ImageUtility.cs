using Quavilor.Foundation.Diagnostics;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Quavilor.Media.Imaging
{
    /// <summary>
    /// Image files of notifications and shared files. File names given with a folder are relative
    /// to that folder; every image written is PNG.
    /// </summary>
    public static class ImageUtility
    {
        private const int ThumbnailSize = 256;

        public static void SaveImageFile(byte[] data, string fullPath)
        {
            File.WriteAllBytes(fullPath, data);
        }

        /// <summary>
        /// An image file is drawn scaled to fit the thumbnail size; any other file is shown by the
        /// icon associated with it.
        /// </summary>
        public static void SaveThumbnail(string sourceFile, string pngTarget)
        {
            using (var thumbnail = CreateThumbnail(sourceFile))
            {
                thumbnail.Save(pngTarget, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Draws the icon over the bottom-right corner of the profile picture, at a third of its
        /// size. False when either image cannot be read or the result cannot be written.
        /// </summary>
        public static bool CombineProfileAndIcon(string folder, string iconFile, string profileFile, string outputFile)
        {
            try
            {
                using (var profile = Image.FromFile(Path.Combine(folder, profileFile)))
                using (var icon = Image.FromFile(Path.Combine(folder, iconFile)))
                using (var combined = new Bitmap(profile.Width, profile.Height))
                {
                    using (var graphics = Graphics.FromImage(combined))
                    {
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graphics.DrawImage(profile, 0, 0, profile.Width, profile.Height);

                        var iconWidth = profile.Width / 3;
                        var iconHeight = profile.Height / 3;
                        graphics.DrawImage(icon, profile.Width - iconWidth, profile.Height - iconHeight, iconWidth, iconHeight);
                    }

                    combined.Save(Path.Combine(folder, outputFile), ImageFormat.Png);
                }

                return true;
            }
            catch (Exception e)
            {
                LogManager.Instance.Write($"Exception : {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Draws the icon, at its own size, in the centre of a circle filled with the background
        /// colour, half as wide again as the icon. False when the icon cannot be read or the result
        /// cannot be written.
        /// </summary>
        public static bool CombineIconInCenterOfCircle(string folder, string iconFile, Color background, string outputFile)
        {
            try
            {
                using (var icon = Image.FromFile(Path.Combine(folder, iconFile)))
                {
                    var size = Math.Max(icon.Width, icon.Height) * 3 / 2;
                    using (var combined = new Bitmap(size, size))
                    {
                        using (var graphics = Graphics.FromImage(combined))
                        using (var brush = new SolidBrush(background))
                        {
                            graphics.SmoothingMode = SmoothingMode.AntiAlias;
                            graphics.FillEllipse(brush, 0, 0, size - 1, size - 1);
                            graphics.DrawImage(icon, (size - icon.Width) / 2, (size - icon.Height) / 2, icon.Width, icon.Height);
                        }

                        combined.Save(Path.Combine(folder, outputFile), ImageFormat.Png);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                LogManager.Instance.Write($"Exception : {e.Message}");
                return false;
            }
        }

        private static Bitmap CreateThumbnail(string sourceFile)
        {
            Image image;
            try
            {
                image = Image.FromFile(sourceFile);
            }
            catch (OutOfMemoryException)
            {
                // The image decoder reports a file that holds no image it can read as out of memory.
                using (var icon = Icon.ExtractAssociatedIcon(sourceFile))
                {
                    return icon.ToBitmap();
                }
            }

            using (image)
            {
                var scale = Math.Min(1.0, (double)ThumbnailSize / Math.Max(image.Width, image.Height));
                return new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
            }
        }
    }
}
