namespace Velveria.Framework.Entities
{
    // The current app version of one OS, as Usp_Web_Get_AppVersionCheck returns it.
    public class AppVersionViewModel
    {
        public string os_type { get; set; }
        public string app_version { get; set; }
        public string force_update_yn { get; set; }
    }
}
