/*
 * Reports the MAUI platform type to code that asks for the current platform through
 * IPlatformService.
 */
using Synevan.Bible.DataObjects.Enums;
using Synevan.Bible.Interfaces.Services;

namespace Synevan.Bible.Services.Platform
{
    public class MauiPlatformService : IPlatformService
    {
        public PlatformType Type => PlatformType.MAUI;
    }
}
