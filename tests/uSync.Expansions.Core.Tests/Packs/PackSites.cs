using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.PropertyEditors;
using Umbraco.Cms.Core.Serialization;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Strings;

using uSync.Expansions.Core.Services;

namespace uSync.Expansions.Core.Tests.Packs;

/// <summary>
///  a small tree on a started site, and the paged loops a caller runs over SyncPackService.
/// </summary>
internal static class PackSites
{
    public record Tree(Guid Language, Guid Dictionary, Guid Template, Guid DocType, Guid DataType, Guid Home, Guid About);

    /// <summary>
    ///  a language, a dictionary item, a text data type, a template, a document type using both,
    ///  and two pages (Home, and About below it).
    /// </summary>
    public static Tree Seed(TestSite site)
    {
        var localization = site.Get<ILocalizationService>();
        var language = new Language("en-US", "English (US)");
        localization.Save(language);
        var dictionary = localization.CreateDictionaryItemWithIdentity("Greeting", null, "Hello");

        var template = site.Get<IFileService>().CreateTemplateWithIdentity("Page", "page", "<h1>page</h1>");

        var dataTypes = site.Get<IDataTypeService>();
        var editor = new DataEditor(site.Get<IDataValueEditorFactory>(), EditorType.PropertyValue) { Alias = "Umbraco.TextBox" };
        var dataType = new DataType(editor, site.Get<IConfigurationEditorJsonSerializer>(), -1) { Name = "Text" };
        dataTypes.Save(dataType);

        var strings = site.Get<IShortStringHelper>();
        var docType = new ContentType(strings, -1) { Alias = "page", Name = "Page", AllowedAsRoot = true };
        docType.AddPropertyType(new PropertyType(strings, dataType, "title") { Name = "Title" }, "content", "Content");
        docType.AllowedTemplates = [template];
        docType.SetDefaultTemplate(template);
        site.Get<IContentTypeService>().Save(docType);

        var content = site.Get<IContentService>();
        var home = content.Create("Home", -1, "page");
        home.SetValue("title", "Welcome");
        home.TemplateId = template.Id;
        content.Save(home);
        var about = content.Create("About", home.Id, "page");
        content.Save(about);

        return new Tree(language.Key, dictionary.Key, template.Key, docType.Key, dataType.Key, home.Key, about.Key);
    }

    public static SyncPackRequest Request(string folder, int pageSize = 2)
        => new() { Folder = folder, HandlerSet = "Default", PageSize = pageSize, Options = new SyncPackOptions() };

    /// <summary>
    ///  calls the step page by page, and folder by folder as the responses say, until all pages are
    ///  processed; returns every response.
    /// </summary>
    public static List<SyncPackResponse> RunPaged(SyncPackRequest request, Func<SyncPackRequest, SyncPackResponse> step)
    {
        var responses = new List<SyncPackResponse>();
        for (var calls = 0; calls < 200; calls++)
        {
            var response = step(request);
            responses.Add(response);
            Assert.True(response.Success, response.Message);
            if (response.AllPagesProcessed) return responses;

            request.PageNumber = response.ResetPaging ? 0 : request.PageNumber + 1;
            if (response.NextFolder is not null) request.HandlerFolder = response.NextFolder;
        }
        throw new InvalidOperationException("paging never completed");
    }

    /// <summary>
    ///  report, clean, import (with second passes) and finalize, as the receiving site runs them.
    /// </summary>
    public static List<uSync.BackOffice.uSyncAction> ReportAndImport(SyncPackService packs, string folder, int pageSize = 2)
    {
        Assert.True(packs.ValidatePack(Request(folder, pageSize)).Success);
        RunPaged(Request(folder, pageSize), packs.ReportChanges);
        var reported = packs.GetReportActions(Request(folder, pageSize)).Actions.ToList();
        packs.CleanReportedFolder(folder);
        RunPaged(Request(folder, pageSize), packs.ImportItems);
        Assert.True(packs.ImportFinalize(Request(folder, pageSize)).Success);
        return reported;
    }

    /// <summary>
    ///  exports every handler of the source into a pack, copies it beside the target and imports
    ///  it there; returns the pack folder as the source wrote it.
    /// </summary>
    public static string Transfer(TestSite source, TestSite target, int pageSize = 2)
    {
        var exportFolder = Path.Combine(source.Root, "pack");
        RunPaged(Request(exportFolder, pageSize), source.Get<SyncPackService>().Export);
        var folder = Path.Combine(target.Root, "pack");
        CopyFolder(exportFolder, folder);
        ReportAndImport(target.Get<SyncPackService>(), folder, pageSize);
        return exportFolder;
    }

    public static void CopyFolder(string source, string target)
    {
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            var to = Path.Combine(target, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(to)!);
            System.IO.File.Copy(file, to, true);
        }
    }
}
