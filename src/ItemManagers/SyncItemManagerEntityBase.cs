/*
 * Resolves integer entity ids and UDIs to sync items through the entity service, for any object
 * type a UDI maps to. A descendant lookup first turns the parent UDI into an object type. At root
 * it then lists every entity of that type; otherwise it lists the descendants of the resolved
 * parent id. Each result is wrapped as a SyncItem carrying the caller's dependency flags. UDIs are
 * built with a fallback, so an entity that cannot produce its own UDI still gets one.
 */
using Microsoft.Extensions.Logging;

using uSync.Core;
using uSync.Core.Dependency;
using uSync.Core.Sync;

using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.Entities;
using Umbraco.Cms.Core.Services;
using Umbraco.Extensions;

namespace uSync.Expansions.Core.ItemManagers;

public abstract class SyncItemManagerEntityBase : SyncItemManagerIndexBase<int>
{
	protected readonly ServiceContext _services;
	protected readonly ILogger<SyncItemManagerBase> _logger;

	public SyncItemManagerEntityBase(ServiceContext services, ILogger<SyncItemManagerBase> logger)
		: base()
	{
		_services = services;
		_logger = logger;
	}

	protected override IEnumerable<SyncItem> GetDecendants(SyncItem? item, DependencyFlags flags)
	{
		// A null parent yields an empty sequence rather than an exception.
		if (item == null) return Enumerable.Empty<SyncItem>();
		_logger.LogDebug("GetDescendants: {item} {flags}", item.Name, flags);

		// Each descendant's UDI falls back to the parent's entity type, so children are treated as
		// sharing the parent's type.
		return GetEntities(item.Udi).Select(x => new SyncItem(flags) { Name = GetEntityName(x), Udi = MakeUdiSafe(item.Udi.EntityType, x) });
	}

	protected override SyncLocalItem? GetLocalEntity(int id)
	{
		// The object type is looked up first because Get takes it as an argument alongside the id.
		var uot = _services.EntityService.GetObjectType(id);
		var item = _services.EntityService.Get(id, uot);
		if (item is null) return null;
		var entityType = UdiEntityTypeHelper.FromUmbracoObjectType(uot);

		return new SyncLocalItem(item.Id)
		{
			Name = item.Name,
			Udi = MakeUdiSafe(entityType, item),
			EntityType = entityType,
			HasChildren = item.HasChildren,
		};
	}

	private IEnumerable<IEntity> GetEntities(Udi udi)
	{
		if (udi == null) return Enumerable.Empty<IEntity>();

		var umbOT = uSyncObjectType.ToUmbracoObjectType(udi.EntityType);
		// Entity types with no matching object type produce no descendants.
		if (umbOT == UmbracoObjectTypes.Unknown) return Enumerable.Empty<IEntitySlim>();

		// A root UDI has no node behind it, so every entity of that object type is returned
		// instead of descendants.
		if (udi.IsRoot)
		{
			return _services.EntityService.GetAll(umbOT);
		}
		else
		{
			_logger.LogDebug("Getting descendants {udi}", udi);
			var parentId = _services.EntityService.GetId(udi);
			// The attempt converts to true only when the UDI resolved to an id; otherwise nothing
			// is returned.
			if (parentId)
			{
				_logger.LogDebug("Found {id} from {udi}", parentId.Result, udi);
				var items = _services.EntityService.GetDescendants(parentId.Result, umbOT);
				_logger.LogDebug("Got {count} descendants", items.Count());
				return items;
			}
			else return Enumerable.Empty<IEntity>();
		}
	}

	private static string GetEntityName(IEntity entity)
	{
		// Slim entities supply their name; any other entity falls back to its numeric id as text.
		return entity is not IEntitySlim entitySlim ? entity.Id.ToString() : entitySlim.Name!;
	}

	private static Udi? MakeUdiSafe(string parentType, IEntity entity)
	{
		try
		{
			return entity.GetUdi();
		}
		catch
		{
			// If GetUdi throws, a GUID UDI is built from the given entity type and the entity key.
			return Udi.Create(parentType, entity.Key);
		}
	}
}
