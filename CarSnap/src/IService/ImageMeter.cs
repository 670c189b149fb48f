/*
 * Returns a zero width and height for any image path given.
 */
namespace IService
{
    public static class ImageMeter
    {
        public static Xamarin.Forms.Size GetImageSize(string sourceFile)
        {
            return Xamarin.Forms.Size.Zero;
        }
    }
}
