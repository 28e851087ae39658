/*
 * Lists the property editor aliases, used by data types, that have no sync value mapper. A fixed
 * set of editor aliases counts as covered without a mapper. Every other alias is checked against
 * the mapper collection, which is resolved lazily on first use.
 */
using System.Collections.Concurrent;

using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;
using Umbraco.Extensions;

using uSync.Core.Mapping;

namespace uSync.Expansions.Core.Services;
public sealed class SyncExpansionsService
{
    private readonly IDataTypeService _dataTypeService;
    private readonly Lazy<SyncValueMapperCollection> _mapperCollection;

    public SyncExpansionsService(Lazy<SyncValueMapperCollection> mapperCollection, IDataTypeService dataTypeService)
    {
        _mapperCollection = mapperCollection;
        _dataTypeService = dataTypeService;
    }

    public List<string> CheckMappers()
    {
        var dataTypes = _dataTypeService.GetAll();
        var results = new List<string>();

        foreach (var dataType in dataTypes)
        {
            // Several data types can share one editor, so an alias already reported is skipped,
            // compared case-insensitively.
            if (results.InvariantContains(dataType.EditorAlias))
                continue;

            if(!HasMapper(dataType))
            {
                results.Add(dataType.EditorAlias);
            }
        }

        return results;
    }

    private bool HasMapper(IDataType dataType)
    {
        if (s_wellknownProperties.InvariantContains(dataType.EditorAlias))
            return true;

        // Reading Value resolves the lazy collection only when an alias is not on the fixed list.
        var mappers = _mapperCollection.Value.GetSyncMappers(dataType.EditorAlias);
        // A null mapper list and an empty one both count as missing.
        return mappers != null && mappers.Any();
    }

    /// <summary>
    /// Editor aliases that CheckMappers treats as covered without looking up a mapper; matched
    /// case-insensitively.
    /// </summary>
    private static readonly string[] s_wellknownProperties =
    [
        "Our.Umbraco.OsmMaps",
        "Bergmania.OpenStreetMap",

        // core umbraco
        "Umbraco.Tags",
        "Umbraco.CheckBoxList",
        "Umbraco.ColorPicker",
        "Umbraco.Decimal",
        "Umbraco.DropDown.Flexible",
        "Umbraco.Integer",
        "Umbraco.Label",
        "Umbraco.ListView",
        "Umbraco.RadioButtonList",
        "Umbraco.Slider",
        "Umbraco.TextArea",
        "Umbraco.TrueFalse",
        "Umbraco.TextBox",
        "Umbraco.EmailAddress",
        "Umbraco.ColorPicker.EyeDropper",
        "Umbraco.UserPicker",
        "Umbraco.MemberGroupPicker",
        "Umbraco.MarkdownEditor",

        // contentment
        "Umbraco.Community.Contentment.TextboxList",
        "Umbraco.Community.Contentment.IconPicker",
        "Umbraco.Community.Contentment.TemplatedLabel",
        "Umbraco.Community.Contentment.RenderMacro",
        "Umbraco.Community.Contentment.NumberInput",
        "Umbraco.Community.Contentment.TextInput",
        "Umbraco.Community.Contentment.EditorNotes",
        "Umbraco.Community.Contentment.Notes",
        "Umbraco.Community.Contentment.CodeEditor",
        "Umbraco.Community.Contentment.Bytes"
    ];
}
