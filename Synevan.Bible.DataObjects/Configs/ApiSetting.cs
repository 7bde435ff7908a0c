/*
 * Plain API settings; its strings default to empty rather than null.
 */
namespace Synevan.Bible.DataObjects.Configs
{
    public class ApiSetting
    {
        public bool AllowCors { get; set; }
        public string Url { get; set; } = string.Empty;
        public string DefaultScope { get; set; } = string.Empty;
        public string BaseRoute { get; set; } = string.Empty;
    }
}
