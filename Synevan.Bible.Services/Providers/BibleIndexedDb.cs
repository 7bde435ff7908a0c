/*
 * An IndexedDB database for the browser that exposes one Bible set of IndexedBibleItem records.
 */
using IndexedDB.Blazor;
using Microsoft.JSInterop;
using Synevan.Bible.DataObjects.Responses.Bibles;

namespace Synevan.Bible.Services.Providers;
public class BibleIndexedDb : IndexedDb
{
    public BibleIndexedDb(IJSRuntime runtime, string name, int version)
        : base(runtime, name, version)
    {
    }


    public IndexedSet<IndexedBibleItem> Bible { get; set; }
}
