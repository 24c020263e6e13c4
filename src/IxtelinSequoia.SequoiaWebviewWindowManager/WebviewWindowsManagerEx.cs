/*
 * Declares an empty webview window manager interface and its memberless implementation.
 */
namespace IxtelinSequoia.SequoiaWebviewWindowManager
{
    public interface IWebviewWindowManager
    {
    }

    public class WebviewWindowsManagerEx : IWebviewWindowManager
    {
    }
}
