/*
 * Keeps string values in a browser IndexedDB store, with each entry under a composite id built
 * from a group key and an item key. Every public method first awaits CreateDb, which opens the
 * database once and caches it in _dbService for all later calls. Reads and matches go through the
 * in-memory Bible collection, and writes only persist when SaveChanges runs. Most exceptions are
 * logged and returned as a Failed StorageResultEvent, or as null from Get.
 */
using IndexedDB.Blazor;
using Microsoft.Extensions.Logging;
using Synevan.Bible.DataObjects.Enums;
using Synevan.Bible.DataObjects.Events;
using Synevan.Bible.DataObjects.Responses.Bibles;
using Synevan.Bible.Interfaces.Providers;
using Synevan.Bible.Services.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Synevan.Bible.Services.Providers;

public class BibleIndexedDbProvider : BaseService<BibleIndexedDbProvider>, IBibleStorageProvider
{
	private IIndexedDbFactory _indexedDbFactory;

	/// <summary>
	/// Null until the first CreateDb call, then reused by every operation on this instance.
	/// </summary>
	private BibleIndexedDb _dbService;

	public static string DbName => "BibleDb";

	public static string StoreName => "Bible";

	public BibleIndexedDbProvider(ILogger<BibleIndexedDbProvider> logger, IIndexedDbFactory indexDbFactory)
		: base(logger)
	{
		_indexedDbFactory = indexDbFactory;
	}

	public async Task<string?> Get(string groupKey, string key)
	{
		try
		{
			Logger.LogDebug("Get :: Start");
			await CreateDb();
			string storeKey = GetKey(groupKey, key);
			// Yields null both when no entry has the composite id and when the entry's Value is
			// null, so callers cannot tell the two apart.
			return _dbService?.Bible.FirstOrDefault(c => c.Id == storeKey)?.Value;
		}
		catch (Exception e)
		{
			Logger.LogError(e, "Get :: Error");
			Logger.LogError(e.ToString());
			return null;
		}
		finally
		{
			Logger.LogDebug("Get  :: End");
		}
	}

	public async Task<StorageResultEvent> Save(string groupKey, string key, string value)
	{
		try
		{
			try
			{
				Logger.LogDebug("Save :: Start");
				await CreateDb();
				string storeKey = GetKey(groupKey, key);
				// An existing entry is changed in place and picked up by SaveChanges; its Group is
				// left as it was.
				IndexedBibleItem indexedBibleItem = _dbService.Bible.FirstOrDefault(c => c.Id == storeKey);
				if (indexedBibleItem != null)
				{
					indexedBibleItem.Value = value;
				}
				else
				{
					_dbService.Bible.Add(new IndexedBibleItem
					{
						Id = storeKey,
						Group = groupKey,
						Value = value
					});
				}
				await _dbService.SaveChanges();
				return CreateResult(StorageResultStatus.Success, storeKey + " saved");
			}
			catch (Exception e)
			{
				Logger.LogError(e, "Save :: Error");
				Logger.LogError(e.ToString());
				return CreateErrorResult(e);
			}
		}
		finally
		{
			Logger.LogDebug("Save :: End");
		}
	}

	public async Task<StorageResultEvent> SaveAll(string groupKey, IReadOnlyDictionary<string, string> items)
	{
		// This check sits outside the try, so a null dictionary throws to the caller instead of
		// becoming a Failed result.
		ArgumentNullException.ThrowIfNull(items);
		try
		{
			await CreateDb();
			// Existing entries are indexed by Id once, so each item is matched without rescanning
			// the store; ToDictionary throws on duplicate Ids, which the catch turns into a Failed
			// result.
			Dictionary<string, IndexedBibleItem> stored = _dbService.Bible.ToDictionary(c => c.Id, c => c);
			foreach (KeyValuePair<string, string> item in items)
			{
				string storeKey = GetKey(groupKey, item.Key);
				if (stored.TryGetValue(storeKey, out var existing))
				{
					existing.Value = item.Value;
				}
				else
				{
					_dbService.Bible.Add(new IndexedBibleItem
					{
						Id = storeKey,
						Group = groupKey,
						Value = item.Value
					});
				}
			}
			await _dbService.SaveChanges();
			// The count covers both updated and newly added items.
			return CreateResult(StorageResultStatus.Success, $"{items.Count} items saved to {groupKey}");
		}
		catch (Exception e)
		{
			Logger.LogError(e, "SaveAll :: Error");
			return CreateErrorResult(e);
		}
	}

	public async Task<StorageResultEvent> Delete(string groupKey, string key)
	{
		try
		{
			Logger.LogDebug("Delete :: Start");
			await CreateDb();
			string storeKey = GetKey(groupKey, key);
			// A missing entry skips SaveChanges and still reports Success, so deleting twice is
			// not an error.
			IndexedBibleItem indexedBibleItem = _dbService?.Bible.FirstOrDefault(c => c.Id == storeKey);
			if (indexedBibleItem != null)
			{
				_dbService.Bible.Remove(indexedBibleItem);
				await _dbService.SaveChanges();
			}
			return CreateResult(StorageResultStatus.Success, storeKey + " deleted");
		}
		catch (Exception e)
		{
			Logger.LogError(e, "Delete :: Error");
			Logger.LogError(e.ToString());
			return CreateErrorResult(e);
		}
		finally
		{
			Logger.LogDebug("Delete :: End");
		}
	}

	public async Task<StorageResultEvent> DeleteAll(string groupKey)
	{
		try
		{
			Logger.LogDebug("DeleteAll :: Start");
			await CreateDb();
			// An empty key makes this "groupKey-", so the prefix match finds every entry in the
			// group; an entry that records its group must name this one, so clearing "a" keeps the
			// entries of a group "a-b".
			string prefix = GetKey(groupKey, string.Empty);
			List<IndexedBibleItem> list = _dbService.Bible.Where(c => c.Id.StartsWith(prefix, StringComparison.Ordinal) && (c.Group ?? groupKey) == groupKey).ToList();
			foreach (IndexedBibleItem item in list)
			{
				_dbService.Bible.Remove(item);
			}
			await _dbService.SaveChanges();
			return CreateResult(StorageResultStatus.Success, groupKey + " cleared");
		}
		catch (Exception e)
		{
			Logger.LogError(e, "DeleteAll :: Error");
			Logger.LogError(e.ToString());
			return CreateErrorResult(e);
		}
		finally
		{
			Logger.LogDebug("DeleteAll  :: End");
		}
	}

	private static string GetKey(string groupKey, string key)
	{
		// For example, group "kjv" and key "Gen1" give "kjv-Gen1"; Get, Save, Delete and DeleteAll
		// all depend on this exact format.
		return groupKey + "-" + key;
	}

	private static StorageResultEvent CreateErrorResult(Exception e)
	{
		// Each result gets a fresh Guid, so two failures with the same message still have distinct
		// transactions.
		return new StorageResultEvent
		{
			Transaction = Guid.NewGuid(),
			Message = e.Message,
			Status = StorageResultStatus.Failed
		};
	}

	private static StorageResultEvent CreateResult(StorageResultStatus status, string message = null)
	{
		return new StorageResultEvent
		{
			Transaction = Guid.NewGuid(),
			Message = message,
			Status = status
		};
	}

	private async Task CreateDb()
	{
		if (_dbService == null)
		{
			// The database is opened at version 1 under the fixed DbName; later calls skip this
			// because the field is set.
			_dbService = await _indexedDbFactory.Create<BibleIndexedDb>(DbName, 1);
		}
	}
}
