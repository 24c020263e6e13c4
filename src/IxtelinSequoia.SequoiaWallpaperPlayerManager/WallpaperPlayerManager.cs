/*
 * Declares an empty wallpaper player manager interface and a memberless class that implements it,
 * nothing more.
 */
namespace IxtelinSequoia.ISequoiaWallpaperPlayerManager
{
    public interface IWallpaperPlayerManager
    {
    }
}

namespace IxtelinSequoia.SequoiaWallpaperPlayerManager
{
    public class WallpaperPlayerManager : IxtelinSequoia.ISequoiaWallpaperPlayerManager.IWallpaperPlayerManager
    {
    }
}
