using Umbraco.Cms.Core.Services;

using uSync.BackOffice.Services;
using uSync.Core;
using uSync.Expansions.Core.Services;

namespace uSync.Expansions.Core.Tests.Packs;

/// <summary>
///  packs through SyncPackService as the started site composes it: one site exports, another
///  reports and imports.
/// </summary>
public class PackServiceTests
{
    [Fact]
    public async Task ExportedPackGivesTheOtherSiteTheSameItems()
    {
        await using var source = await TestSite.StartAsync();
        await using var target = await TestSite.StartAsync();
        var tree = PackSites.Seed(source);

        var exportFolder = Path.Combine(source.Root, "pack");
        var exported = PackSites.RunPaged(PackSites.Request(exportFolder), source.Get<SyncPackService>().Export);
        Assert.Contains(exported.SelectMany(x => x.Actions), x => x.key == tree.About && x.Change == ChangeType.Export);

        var folder = Path.Combine(target.Root, "pack");
        PackSites.CopyFolder(exportFolder, folder);
        var reported = PackSites.ReportAndImport(target.Get<SyncPackService>(), folder);
        Assert.Contains(reported, x => x.key == tree.Home && x.Change == ChangeType.Import);

        var content = target.Get<IContentService>();
        var home = content.GetById(tree.Home);
        var about = content.GetById(tree.About);
        Assert.NotNull(home);
        Assert.Equal(home.Id, about?.ParentId);
        Assert.Equal("Welcome", home.GetValue<string>("title"));
        Assert.Equal(tree.Template, target.Get<IFileService>().GetTemplate(home.TemplateId ?? 0)?.Key);
        Assert.Equal(tree.DocType, home.ContentType.Key);
        Assert.Equal("Hello", target.Get<ILocalizationService>().GetDictionaryItemById(tree.Dictionary)?.Translations.Single().Value);
        Assert.NotNull(target.Get<ILocalizationService>().GetLanguageByIsoCode("en-US"));
        Assert.Equal(tree.DataType, target.Get<IContentTypeService>().Get(tree.DocType)?.PropertyTypes.Single().DataTypeKey);

        var results = target.Get<SyncPackService>().GetImportResults(PackSites.Request(folder)).Actions;
        Assert.All(results, x => Assert.True(x.Success, x.Message));
    }
}
