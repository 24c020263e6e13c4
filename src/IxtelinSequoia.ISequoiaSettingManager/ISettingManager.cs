/*
 * Settings contract: a screensaver-mode flag and a hidden auto-start query.
 */
namespace IxtelinSequoia.ISequoiaSettingManager
{
    public interface ISettingManager
    {
        bool IsRunAsScreenSaver { get; set; }

        bool GetIsAutoStartByHiden();
    }
}
