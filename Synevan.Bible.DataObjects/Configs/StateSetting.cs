/*
 * State settings where automatic saving is on unless turned off.
 */
namespace Synevan.Bible.DataObjects.Configs
{
    public class StateSetting
    {
        public bool AutoSave { get; set; } = true;
    }
}
