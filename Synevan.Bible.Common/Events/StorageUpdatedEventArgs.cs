/*
 * Event arguments carrying a single string key, set once at construction.
 */
using System;

namespace Synevan.Bible.Common.Events;

public class StorageUpdatedEventArgs : EventArgs
{
    public StorageUpdatedEventArgs(string key)
    {
        Key = key;
    }

    public string Key { get; }
}
