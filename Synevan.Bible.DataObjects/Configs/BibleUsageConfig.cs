/*
 * An empty configuration type with only a parameterless constructor.
 */
using System.Reflection.Metadata.Ecma335;

namespace Synevan.Bible.DataObjects.Configs
{
    public class BibleUsageConfig
    {
        public BibleUsageConfig()
        {
        }
    }
}
