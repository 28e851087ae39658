using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.PropertyEditors;
using Umbraco.Cms.Core.Serialization;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Strings;
using Umbraco.Extensions;

namespace uSync.Expansions.Core.Tests.Dependencies;

/// <summary>
///  a small site put in through the Umbraco services: two languages, a dictionary item with a
///  child, a master and a page template, a text data type, a block list data type on an element
///  type and one with no blocks, a culture-variant page type, a home page with a child and a
///  domain, an image in a media folder, a member type, a macro and a relation type.
/// </summary>
public sealed class SmallSite
{
    public required ILanguage English, Danish;
    public required IDictionaryItem Greeting, GreetingChild;
    public required ITemplate Master, PageTemplate;
    public required IDataType Text, Blocks, NoBlocks;
    public required IContentType Element, Page;
    public required IContent Home, Child;
    public required IDomain Domain;
    public required IMediaType ImageType;
    public required IMemberType MemberType;
    public required IMedia Folder, Image;
    public required IMacro Macro;
    public required IRelationType Relation;

    /// <summary>each item's udi by its field name.</summary>
    public Dictionary<string, Udi> Udis { get; private set; } = [];

    private static readonly IConfigurationEditorJsonSerializer Json = new JsonConfig();

    private sealed class JsonConfig : IConfigurationEditorJsonSerializer
    {
        public string Serialize(object? input) => Newtonsoft.Json.JsonConvert.SerializeObject(input);
        public T? Deserialize<T>(string input) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(input);
        public T? DeserializeSubset<T>(string input, string key) => throw new NotSupportedException();
    }

    private sealed class Editor : DataEditor
    {
        public Editor(string alias) : base(null!) => Alias = alias;

        protected override IConfigurationEditor CreateConfigurationEditor() => new AnyConfiguration();
    }

    private sealed class AnyConfiguration : ConfigurationEditor
    {
        public override bool IsConfiguration(object obj) => true;
    }

    public static IDataType NewDataType(string editorAlias, string name)
        => new DataType(new Editor(editorAlias), Json) { Name = name };

    public static SmallSite Seed(TestSite site)
    {
        var strings = site.Get<IShortStringHelper>();
        var localization = site.Get<ILocalizationService>();
        var files = site.Get<IFileService>();
        var dataTypes = site.Get<IDataTypeService>();
        var contentTypes = site.Get<IContentTypeService>();
        var content = site.Get<IContentService>();

        var english = localization.GetLanguageByIsoCode("en-US") ?? new Language("en-US", "English (United States)") { IsDefault = true };
        localization.Save(english);
        var danish = new Language("da-DK", "Danish");
        localization.Save(danish);

        var greeting = new DictionaryItem("Greeting");
        localization.Save(greeting);
        var greetingChild = new DictionaryItem(greeting.Key, "Greeting.Child");
        localization.Save(greetingChild);

        var master = new Template(strings, "Master", "master");
        files.SaveTemplate(master);
        var pageTemplate = new Template(strings, "Page", "page");
        pageTemplate.SetMasterTemplate(master);
        files.SaveTemplate(pageTemplate);

        var text = NewDataType(Constants.PropertyEditors.Aliases.TextBox, "Text");
        dataTypes.Save(text);

        var element = new ContentType(strings, -1) { Alias = "block", Name = "Block", IsElement = true };
        element.AddPropertyType(new PropertyType(strings, text, "title") { Name = "Title" });
        contentTypes.Save(element);

        var blocks = NewDataType(Constants.PropertyEditors.Aliases.BlockList, "Blocks");
        blocks.Configuration = new BlockListConfiguration { Blocks = [new BlockListConfiguration.BlockConfiguration { ContentElementTypeKey = element.Key }] };
        dataTypes.Save(blocks);

        var noBlocks = NewDataType(Constants.PropertyEditors.Aliases.BlockList, "No blocks");
        noBlocks.Configuration = new BlockListConfiguration();
        dataTypes.Save(noBlocks);

        var page = new ContentType(strings, -1) { Alias = "page", Name = "Page", Variations = ContentVariation.Culture };
        page.AddPropertyType(new PropertyType(strings, text, "heading") { Name = "Heading" });
        page.AddPropertyType(new PropertyType(strings, blocks, "blocks") { Name = "Blocks" });
        page.AllowedTemplates = [pageTemplate];
        page.SetDefaultTemplate(pageTemplate);
        contentTypes.Save(page);

        var home = new Content("Home", -1, page) { TemplateId = pageTemplate.Id };
        home.SetCultureName("Home", "en-US");
        home.SetCultureName("Hjem", "da-DK");
        content.Save(home);
        var child = new Content("Child", home.Id, page);
        child.SetCultureName("Child", "en-US");
        content.Save(child);

        var domain = new UmbracoDomain("example.com") { RootContentId = home.Id, LanguageId = english.Id };
        site.Get<IDomainService>().Save(domain);

        var imageType = new MediaType(strings, -1) { Alias = "image", Name = "Image" };
        imageType.AddPropertyType(new PropertyType(strings, text, "alt") { Name = "Alt" });
        site.Get<IMediaTypeService>().Save(imageType);
        var media = site.Get<IMediaService>();
        var folder = new Umbraco.Cms.Core.Models.Media("Pictures", -1, imageType);
        media.Save(folder);
        var image = new Umbraco.Cms.Core.Models.Media("Cat", folder.Id, imageType);
        media.Save(image);

        var memberType = new MemberType(strings, -1) { Alias = "person", Name = "Person" };
        memberType.AddPropertyType(new PropertyType(strings, text, "nickname") { Name = "Nickname" });
        site.Get<IMemberTypeService>().Save(memberType);

        var macro = new Macro(strings, "latest", "Latest", "~/Views/MacroPartials/latest.cshtml");
        site.Get<IMacroService>().Save(macro);
        var relation = new RelationType("Related", "related", false, Constants.ObjectTypes.Document, Constants.ObjectTypes.Document, false);
        site.Get<IRelationService>().Save(relation);

        var seeded = new SmallSite
        {
            English = english, Danish = danish, Greeting = greeting, GreetingChild = greetingChild,
            Master = master, PageTemplate = pageTemplate, Text = text, Blocks = blocks, NoBlocks = noBlocks, Element = element,
            Page = page, Home = home, Child = child, Domain = domain, ImageType = imageType, MemberType = memberType,
            Folder = folder, Image = image, Macro = macro, Relation = relation,
        };
        seeded.Udis = new Dictionary<string, Udi>
        {
            ["English"] = english.GetUdi(), ["Danish"] = danish.GetUdi(), ["Greeting"] = greeting.GetUdi(),
            ["GreetingChild"] = greetingChild.GetUdi(), ["Master"] = master.GetUdi(), ["PageTemplate"] = pageTemplate.GetUdi(),
            ["Text"] = text.GetUdi(), ["Blocks"] = blocks.GetUdi(), ["NoBlocks"] = noBlocks.GetUdi(), ["Element"] = element.GetUdi(), ["Page"] = page.GetUdi(),
            ["Home"] = home.GetUdi(), ["Child"] = child.GetUdi(), ["Domain"] = Udi.Create("domain", domain.Key),
            ["ImageType"] = imageType.GetUdi(), ["MemberType"] = memberType.GetUdi(), ["Folder"] = folder.GetUdi(),
            ["Image"] = image.GetUdi(), ["Macro"] = macro.GetUdi(), ["Relation"] = relation.GetUdi(),
        };
        return seeded;
    }
}
