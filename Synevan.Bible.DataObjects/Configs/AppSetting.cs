/*
 * Application settings: a required version and API block, plus an insights connection string
 * defaulting to empty.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace Synevan.Bible.DataObjects.Configs
{
    /// <summary>
    /// Configuration information related to the application state.
    /// </summary>
    public class AppSetting
    {
        public required string Version { get; set; }
        public string InsightsConnectionString { get; set; } = string.Empty;
        public required ApiSetting Api { get; set; }

        /// <summary>
        /// Default serializer options keep PascalCase names and write Api as a nested object.
        /// </summary>
        public string ToJson()
        {
            return JsonSerializer.Serialize(this);
        }
    }
}
