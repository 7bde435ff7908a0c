// Stand-in for the IndexedDB.Blazor package (the browser's IndexedDB through JS interop), which is
// not served here. Each database's object stores keep their records in memory, held by the factory,
// so they last as long as the factory does; nothing reaches the browser.
using System.Collections;
using System.Reflection;
using Microsoft.JSInterop;

namespace IndexedDB.Blazor;

public interface IIndexedDbFactory
{
    Task<T> Create<T>(string name, int version) where T : IndexedDb;
}

/// <summary>
/// Opens databases by name; a database opened twice sees the records saved through the first.
/// </summary>
public sealed class IndexedDbFactory(IJSRuntime runtime) : IIndexedDbFactory
{
    private readonly Dictionary<string, Dictionary<string, List<object>>> _databases = [];

    public Task<T> Create<T>(string name, int version) where T : IndexedDb
    {
        Dictionary<string, List<object>>? stores;
        lock (_databases)
        {
            if (!_databases.TryGetValue(name, out stores))
                _databases[name] = stores = [];
        }

        var db = (T)Activator.CreateInstance(typeof(T), runtime, name, version)!;
        db.Open(stores);
        return Task.FromResult(db);
    }
}

/// <summary>
/// A database: each public <see cref="IndexedSet{T}"/> property is the object store of that name.
/// </summary>
public abstract class IndexedDb
{
    private readonly List<IStoredSet> _sets = [];

    protected IndexedDb(IJSRuntime runtime, string name, int version)
    {
        Name = name;
        Version = version;
    }

    public string Name { get; }

    public int Version { get; }

    /// <summary>Writes every store's added, changed and removed records.</summary>
    public Task SaveChanges()
    {
        foreach (var set in _sets)
            set.Commit();
        return Task.CompletedTask;
    }

    internal void Open(Dictionary<string, List<object>> stores)
    {
        foreach (var property in GetType().GetProperties())
        {
            var type = property.PropertyType;
            if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(IndexedSet<>))
                continue;

            List<object>? records;
            lock (stores)
            {
                if (!stores.TryGetValue(property.Name, out records))
                    stores[property.Name] = records = [];
            }

            var set = (IStoredSet)Activator.CreateInstance(
                type, BindingFlags.Instance | BindingFlags.NonPublic, null, [records], null)!;
            property.SetValue(this, set);
            _sets.Add(set);
        }
    }
}

internal interface IStoredSet
{
    void Commit();
}

/// <summary>
/// An object store's records; records added or removed are written to the store only when the
/// database's SaveChanges runs, and what others saved is seen at once.
/// </summary>
public sealed class IndexedSet<T> : IStoredSet, IEnumerable<T>
{
    private readonly List<object> _stored;
    private readonly List<T> _added = [];
    private readonly List<T> _removed = [];

    internal IndexedSet(List<object> stored) => _stored = stored;

    public void Add(T item)
    {
        _removed.Remove(item);
        _added.Add(item);
    }

    public bool Remove(T item)
    {
        if (_added.Remove(item))
            return true;
        if (!this.Contains(item))
            return false;
        _removed.Add(item);
        return true;
    }

    public IEnumerator<T> GetEnumerator()
    {
        lock (_stored)
        {
            return _stored.Cast<T>().Where(i => !_removed.Contains(i)).Concat(_added).ToList().GetEnumerator();
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    void IStoredSet.Commit()
    {
        lock (_stored)
        {
            foreach (var item in _removed)
                _stored.Remove(item!);
            _stored.AddRange(_added.Cast<object>());
        }
        _added.Clear();
        _removed.Clear();
    }
}
