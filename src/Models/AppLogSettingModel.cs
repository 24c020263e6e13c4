/*
 * Settings model with a single debug mode flag.
 */
namespace SequoiaClientHost.Models
{
    public class AppLogSettingModel
    {
        public bool DebugMode { get; set; }
    }
}
