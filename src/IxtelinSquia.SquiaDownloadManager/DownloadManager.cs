/*
 * Declares an empty download manager interface and a memberless class implementing it.
 */
namespace IxtelinSequoia.ISequoiaDownloadManager
{
    public interface IDownloadManager
    {
    }
}

namespace IxtelinSquia.SquiaDownloadManager
{
    public class DownloadManager : IxtelinSequoia.ISequoiaDownloadManager.IDownloadManager
    {
    }
}
