/*
 * Stores named result dictionaries under a Guid id: save asynchronously, read all or one by name,
 * clear by pattern, or remove everything for the id.
 */
namespace uSync.Expansions.Core.Processing.Services;

public interface ISyncProcessingStorageService
{
    void RemoveStorage(Guid id);
    void ClearStorage(Guid id, string pattern);

    List<Dictionary<string, object>> GetResults(Guid id);
    Dictionary<string, object>? GetSingleResult(Guid id, string name);

    Task SaveToStorage(Guid id, string name, Dictionary<string, object> data);
}
