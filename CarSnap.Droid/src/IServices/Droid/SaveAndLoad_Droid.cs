/*
 * Android implementation of ISaveAndLoad, registered with the Xamarin.Forms DependencyService,
 * that stores text and images as files in the SpecialFolder.Personal folder. Every public method
 * turns a bare file name into a full path through CreatePathToFile. SaveImageAsync first writes
 * the incoming stream to a file with the prefix "tmp_", then passes it to ResizeImage, which
 * writes the final file so that it fits within 1024 by 1024 pixels. GetImageSize reads only an
 * image's bounds and never loads its pixels.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Android.Widget;
using Android.Graphics;

using CarSnap;
using Xamarin.Forms;

[assembly: Dependency(typeof(IServices.Droid.SaveAndLoad_Droid))]
namespace IServices.Droid
{
    public class SaveAndLoad_Droid :  ISaveAndLoad
    {
        public SaveAndLoad_Droid()
        {
        }

        public async Task SaveTextAsync(string filename, string text)
        {
            string path = CreatePathToFile(filename);
            // File.CreateText replaces any existing file of the same name.
            using (var streamWriter = File.CreateText(path))
            {
                await streamWriter.WriteAsync(text);
            }
        }

        public async Task SaveImageAsync(string filename, Stream streamIn)
        {
            string tempFile = CreatePathToFile("tmp_" + filename);
            string targetFile = CreatePathToFile(filename);
            using (var fileStream = File.Create(tempFile))
            {
                // The stream is copied synchronously, starting from its current position.
                streamIn.CopyTo(fileStream);
            }
            await ResizeImage(tempFile, targetFile, 1024f, 1024f);
        }

        public async Task<string> LoadTextAsync(string filename)
        {
            string path = CreatePathToFile(filename);
            // File.OpenText throws if the file does not exist; FileExists lets callers check
            // first.
            using (var streamReader = File.OpenText(path))
            {
                return await streamReader.ReadToEndAsync();
            }
        }

        public string getFilePath(string filename)
        {
            return CreatePathToFile(filename);
        }

        public bool FileExists(string filename)
        {
            var filePath = CreatePathToFile(filename);
            return File.Exists(filePath);
        }

        public ImageSource GetImage(string filename)
        {
            var filePath = CreatePathToFile(filename);
            return ImageSource.FromFile(filePath);
        }

        public Size GetImageSize(string filename)
        {
            // With InJustDecodeBounds set, DecodeFile allocates no bitmap and only fills OutWidth
            // and OutHeight.
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };

            BitmapFactory.DecodeFile(CreatePathToFile(filename), options);

            return new Size(options.OutWidth, options.OutHeight);
        }

        public async Task ResizeImage(string sourceFile, string targetFile, float maxWidth, float maxHeight)
        {
            try
            {
                // If the source file is missing, the method returns without writing anything and
                // without throwing.
                if (File.Exists(sourceFile))
                {
                    BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = false, InPurgeable = true };
                    Bitmap originalImage = BitmapFactory.DecodeFile(sourceFile, options);
                    if (originalImage != null)
                    {
                        var matrix = new Matrix();
                        var ei =new Android.Media.ExifInterface(sourceFile);
                        var orientation = ei.GetAttribute ("Orientation");
                        // The standard EXIF orientation values 6, 3 and 8 become rotations of 90,
                        // 180 and 270 degrees; any other value, or a missing tag, gives 0.
                        matrix.PostRotate(orientation == "6" ? 90 : orientation == "3" ? 180 : orientation == "8" ? 270 : 0);

                        // determine the source image ratio
                        Size originalSize = new Size(originalImage.GetBitmapInfo().Width, originalImage.GetBitmapInfo().Height);

                        // The smaller ratio keeps the aspect ratio. For example, a 4000 by 3000
                        // image gives min(0.256, 0.341) = 0.256, so the output is 1024 by 768.
                        var ratio = Math.Min(maxWidth / originalSize.Width, maxHeight / originalSize.Height);

                        // create the new folder if it doesn't exists
                        string targetFolder = System.IO.Path.GetDirectoryName(targetFile);
                        if (!Directory.Exists(targetFolder))
                        {
                            Directory.CreateDirectory(targetFolder);
                        }

                        // Above 0.9 the file is copied unchanged, without rotation, so the copy
                        // can be up to about 1137 pixels wide; smaller images are never enlarged.
                        // For example, 1100 by 800 gives a ratio of 0.93, so that file is copied.
                        if (ratio > 0.9)
                        {
                            // we don't need to do a resizing, just save the file as it
                            File.Delete(targetFile);
                            // File.Copy without overwrite throws if the target already exists,
                            // which is why the target is deleted first.
                            File.Copy(sourceFile, targetFile);
                        }
                        else
                        {
                            // calculate the resized height of the image 
                            var height = originalSize.Height * ratio;

                            // create a resized copy, turned upright as its orientation tells
                            using (var scaledImage = Bitmap.CreateScaledBitmap(originalImage, (int)(originalSize.Width * ratio), (int)height, true))
                            using (var resizedImage = Bitmap.CreateBitmap(scaledImage, 0, 0, (int)(originalSize.Width * ratio), (int)height, matrix, true))
                            {
                                // save the resulting image in a new file
                                using (Stream stream = File.Create(targetFile))
                                {
                                    // Any name ending in "png", in any case, is saved as lossless
                                    // PNG; all other names are saved as JPEG at quality 95.
                                    if (targetFile.ToLower().EndsWith("png"))
                                    {
                                        resizedImage.Compress(Bitmap.CompressFormat.Png, 100, stream);
                                    }
                                    else
                                    {
                                        resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 95, stream);
                                    }
                                }
                                // Recycle frees the bitmap's pixel memory right away instead of
                                // waiting for garbage collection.
                                resizedImage.Recycle();
                            }
                        }

                        originalImage.Recycle();
                    }
                    else // can't open image
                    {
                        Android.Util.Log.Error("ResizeImage", "Image scaling failed: " + sourceFile);
                        // This exception, like any other raised in the try block, reaches the
                        // caller through the catch below.
                        throw new IOException("Image scaling failed: " + sourceFile);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        string CreatePathToFile(string filename)
        {
            string docsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // If filename is already an absolute path, Path.Combine returns it unchanged and
            // ignores docsFolder.
            string path = System.IO.Path.Combine(docsFolder, filename);
            return path;
        }
    }
}
