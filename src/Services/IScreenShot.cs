/*
 * Captures the screen as bytes or a saved file path, and shares an image with a subject and
 * message.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MelreRio.Services
{
    public interface IScreenshot
    {
        Task<string> CaptureAndSaveAsync();

        Task<byte[]> CaptureAsync();

        Task<int> Share(string subject, string message, ImageSource image);
    }
}
