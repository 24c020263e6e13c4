/*
 * Declares an empty wallpaper manager interface and a memberless class that implements it.
 */
namespace IxtelinSequoia.ISequoiaWallpaperManager
{
    public interface IWallpaperManager
    {
    }
}

namespace IxtelinSequoia.SequoiaWallpaperManager
{
    public class WallpaperManager : IxtelinSequoia.ISequoiaWallpaperManager.IWallpaperManager
    {
    }
}
