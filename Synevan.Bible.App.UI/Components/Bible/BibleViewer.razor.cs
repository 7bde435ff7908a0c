using Synevan.Bible.App.UI.Components.Providers;
using Synevan.Bible.Interfaces.Services;

namespace Synevan.Bible.App.UI.Components.Bible
{
    /// <summary>
    /// Inherits service access for IBibleFileService through ServiceProviderBase; declares nothing
    /// of its own but the empty state hook the base requires.
    /// </summary>
    public class BibleViewer : ServiceProviderBase<BibleViewer, IBibleFileService>
    {
        protected override void OnStateChange(string propertyName)
        {
        }
    }
}
