/*
 * Holds the BibleClientConfig it is constructed with for the client's lifetime.
 */
using Synevan.Bible.DataObjects.Configs;

namespace Synevan.Bible.DataObjects.Clients
{
    public class BibleClient
    {
        private readonly BibleClientConfig _config;

        public BibleClient(BibleClientConfig config)
        {
            _config = config;
        }
    }
}
