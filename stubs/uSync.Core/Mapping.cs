// Stand-in for the sync library's uSync.Core.Mapping namespace (not available here): value mappers
// and their collection. Editors without a mapper have their values passed through unchanged.
using Umbraco.Cms.Core.Composing;
using Umbraco.Extensions;

namespace uSync.Core.Mapping;

/// <summary>
///  Changes a property value of some editors on its way out of and into a site.
/// </summary>
public interface ISyncMapper
{
    string[] Editors { get; }

    string? GetExportValue(object value, string editorAlias);

    object? GetImportValue(string value, string editorAlias);
}

public class SyncValueMapperCollectionBuilder
    : LazyCollectionBuilderBase<SyncValueMapperCollectionBuilder, SyncValueMapperCollection, ISyncMapper>
{
    protected override SyncValueMapperCollectionBuilder This => this;
}

/// <summary>
///  Every value mapper found in the loaded assemblies.
/// </summary>
public class SyncValueMapperCollection : BuilderCollectionBase<ISyncMapper>
{
    public SyncValueMapperCollection(Func<IEnumerable<ISyncMapper>> items)
        : base(items)
    { }

    /// <summary>
    ///  The mappers that handle an editor.
    /// </summary>
    public IEnumerable<ISyncMapper> GetSyncMappers(string editorAlias)
        => this.Where(x => x.Editors.InvariantContains(editorAlias)).ToList();

    /// <summary>
    ///  The value as it is exported: the first mapper's result, or the value itself.
    /// </summary>
    public string GetExportValue(string value, string editorAlias)
    {
        var mapper = GetSyncMappers(editorAlias).FirstOrDefault();
        return mapper is null ? value : mapper.GetExportValue(value, editorAlias) ?? value;
    }

    /// <summary>
    ///  The value as it is imported: the first mapper's result, or the value itself.
    /// </summary>
    public object GetImportValue(string value, string editorAlias)
    {
        var mapper = GetSyncMappers(editorAlias).FirstOrDefault();
        return mapper is null ? value : mapper.GetImportValue(value, editorAlias) ?? value;
    }
}
