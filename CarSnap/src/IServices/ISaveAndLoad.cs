using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IServices
{
    /// <summary>
    /// Files in the app's own folder, as the platform keeps them.
    /// </summary>
    public interface ISaveAndLoad
    {
        Task SaveTextAsync(string filename, string text);

        Task<string> LoadTextAsync(string filename);

        /// <summary>
        /// Saves the image, scaled down to the largest size that the platform keeps.
        /// </summary>
        Task SaveImageAsync(string filename, Stream streamIn);

        bool FileExists(string filename);

        ImageSource GetImage(string filename);

        Size GetImageSize(string filename);
    }
}
