// Stand-in for the sync library's uSync.Core.Serialization.Serializers namespace (not available
// here): the parts of a document's or media item's XML that content and media share (name,
// parent, type, culture names, property values).
using System.Globalization;
using System.Xml.Linq;

using Umbraco.Cms.Core.Models;
using Umbraco.Extensions;

using uSync.Core.Mapping;

namespace uSync.Core.Serialization.Serializers;

internal static class ContentXml
{
    /// <summary>
    ///  &lt;Info&gt; with Name, Parent Key, ContentType alias and, for culture-variant types, the
    ///  culture names.
    /// </summary>
    public static XElement Info(IContentBase item, Guid parentKey)
    {
        var info = new XElement("Info",
            new XElement("Name", item.Name),
            new XElement("Parent", new XAttribute("Key", parentKey)),
            new XElement("ContentType", item.ContentType.Alias));
        if (item.CultureInfos?.Count > 0)
        {
            info.Add(new XElement("CultureNames", item.CultureInfos.Values.OrderBy(x => x.Culture)
                .Select(x => new XElement("Name", new XAttribute("Culture", x.Culture), x.Name))));
        }
        return info;
    }

    public static void ReadInfo(IContentBase item, XElement? info, string name)
    {
        var cultureNames = info?.Element("CultureNames")?.Elements("Name").ToList() ?? [];
        foreach (var cultureName in cultureNames)
            item.SetCultureName(cultureName.Value, cultureName.Attribute("Culture")?.Value);
        if (cultureNames.Count == 0) item.Name = name;
    }

    /// <summary>
    ///  &lt;Properties&gt;&lt;alias&gt;&lt;Value Culture Segment&gt; for each value that is set, in
    ///  an allowed culture, mapped for export by the editor's mapper.
    /// </summary>
    public static XElement Properties(IContentBase item, Func<IPropertyValue, object?> getValue, SyncValueMapperCollection mappers, SyncCultures cultures)
    {
        var node = new XElement("Properties");
        foreach (var property in item.Properties.OrderBy(x => x.Alias))
        {
            var values = new XElement(property.Alias);
            foreach (var value in property.Values.OrderBy(x => x.Culture).ThenBy(x => x.Segment))
            {
                if (!string.IsNullOrEmpty(value.Culture) && !cultures.IsValid(value.Culture)) continue;
                var text = Convert.ToString(getValue(value), CultureInfo.InvariantCulture);
                if (text is null) continue;

                values.Add(new XElement("Value",
                    new XAttribute("Culture", value.Culture ?? string.Empty),
                    new XAttribute("Segment", value.Segment ?? string.Empty),
                    new XCData(mappers.GetExportValue(text, property.PropertyType.PropertyEditorAlias))));
            }
            node.Add(values);
        }
        return node;
    }

    /// <summary>
    ///  Sets each value on the item's property of that alias, mapped for import.
    /// </summary>
    public static void ReadProperties(IContentBase item, XElement? properties, SyncValueMapperCollection mappers)
    {
        foreach (var property in properties?.Elements() ?? [])
        {
            if (!item.HasProperty(property.Name.LocalName)) continue;
            var editorAlias = item.Properties[property.Name.LocalName]!.PropertyType.PropertyEditorAlias;
            foreach (var value in property.Elements("Value"))
            {
                item.SetValue(property.Name.LocalName,
                    mappers.GetImportValue(value.Value, editorAlias),
                    value.Attribute("Culture")?.Value.NullOrWhiteSpaceAsNull(),
                    value.Attribute("Segment")?.Value.NullOrWhiteSpaceAsNull());
            }
        }
    }
}
