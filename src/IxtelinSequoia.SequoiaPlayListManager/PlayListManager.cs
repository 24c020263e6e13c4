/*
 * Declares an empty playlist manager interface and a memberless class that implements it.
 */
namespace IxtelinSequoia.ISequoiaPlayListManager
{
    public interface IPlayListManager
    {
    }
}

namespace IxtelinSequoia.SequoiaPlayListManager
{
    public class PlayListManager : IxtelinSequoia.ISequoiaPlayListManager.IPlayListManager
    {
    }
}
