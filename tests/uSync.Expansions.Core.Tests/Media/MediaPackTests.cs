using System.IO.Compression;
using System.Xml.Linq;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using File = System.IO.File;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Strings;
using Umbraco.Extensions;

using uSync.Core;
using uSync.Core.Dependency;
using uSync.Core.Sync;
using uSync.Expansions.Core.Physical;
using uSync.Expansions.Core.Restore;
using uSync.Expansions.Core.Services;
using uSync.Expansions.Core.Tests.Dependencies;
using uSync.Expansions.Core.Tests.Packs;

namespace uSync.Expansions.Core.Tests.Media;

/// <summary>
///  two site folders: "a" makes the packs, "b" takes them in.
/// </summary>
public sealed class TwoSites : IAsyncLifetime
{
    public TestSite A { get; private set; } = null!;
    public TestSite B { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        A = await TestSite.StartAsync();
        B = await TestSite.StartAsync();
    }

    public async Task DisposeAsync()
    {
        await A.DisposeAsync();
        await B.DisposeAsync();
    }
}

public class MediaPackTests(TwoSites sites) : IClassFixture<TwoSites>
{
    private TestSite A => sites.A;
    private TestSite B => sites.B;

    private static void Write(TestSite site, string path, string content)
    {
        var file = Path.Combine(site.Root, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, content);
    }

    private static string Read(TestSite site, string path)
    {
        var file = Path.Combine(site.Root, path);
        return File.Exists(file) ? File.ReadAllText(file) : "(missing)";
    }

    private static SyncPackRequest Request(TestSite site, SyncPackOptions? options = null) => new()
    {
        Folder = site.Get<SyncPackFileService>().MakeTempFolder(Path.Combine(site.Root, "umbraco", "Data", "TEMP", "packs")),
        PageSize = 50,
        Options = options ?? new SyncPackOptions(),
    };

    /// <summary>
    ///  unpacks a pack zip into the request's folder, as the receiving site does.
    /// </summary>
    private static void Unpack(TestSite site, SyncPackRequest request, Stream zip)
        => site.Get<SyncPackFileService>().UnpackStream(Path.Combine(request.Folder!, "pack.zip"), zip);

    private static Guid AddMedia(TestSite site, string name, string umbracoFile)
    {
        var strings = site.Get<IShortStringHelper>();
        var types = site.Get<IMediaTypeService>();
        var type = types.Get("testImage");
        if (type is null)
        {
            type = new MediaType(strings, -1) { Alias = "testImage", Name = "Test image" };
            type.AddPropertyType(new PropertyType(strings, Constants.PropertyEditors.Aliases.ImageCropper, ValueStorageType.Ntext, Constants.Conventions.Media.File));
            types.Save(type);
        }

        var media = new Umbraco.Cms.Core.Models.Media(name, -1, type);
        media.SetValue(Constants.Conventions.Media.File, umbracoFile);
        site.Get<IMediaService>().Save(media);
        return media.Key;
    }

    [Fact]
    public void ExportAllMediaPackExportAndImportMediaRestoreTheFiles()
    {
        Write(A, "wwwroot/media/ab12/photo.jpg", "photo bytes");
        Write(A, "wwwroot/media/cd34/doc.pdf", "doc bytes");
        AddMedia(A, "Photo", """{"src":"/media/ab12/photo.jpg","crops":[]}""");
        AddMedia(A, "Doc", "/media/cd34/doc.pdf");

        var export = Request(A);
        Assert.True(A.Get<SyncPackService>().ExportAllMedia(export).Success);
        var names = Directory.GetFiles(Path.Combine(export.Folder!, "media"), "_names.json", SearchOption.AllDirectories)
            .Select(File.ReadAllText);
        Assert.Contains(names, x => x.Contains("/media/ab12/photo.jpg"));

        using var zip = A.Get<SyncPackService>().PackExport(export);
        Assert.False(Directory.Exists(export.Folder));

        var import = Request(B);
        Unpack(B, import, zip);
        Assert.True(B.Get<SyncPackService>().ImportMedia(import).Success);

        Assert.Equal("photo bytes", Read(B, "wwwroot/media/ab12/photo.jpg"));
        Assert.Equal("doc bytes", Read(B, "wwwroot/media/cd34/doc.pdf"));
    }

    [Fact]
    public void ExportMediaAndPackMediaCarryTheFilesOfTheirItems()
    {
        Write(A, "wwwroot/media/ef56/one.png", "one");
        Write(A, "wwwroot/media/ef57/two.png", "two");
        var one = AddMedia(A, "One", "/media/ef56/one.png");
        var two = AddMedia(A, "Two", "/media/ef57/two.png");

        // ExportMedia takes the media among the pack's dependencies; an empty names file is started afresh.
        var export = Request(A);
        A.Get<SyncPackFileService>().SaveDependencies(export.Folder!,
            [new uSyncDependency { Name = "One", Udi = new GuidUdi("media", one) }, new uSyncDependency { Name = "Page", Udi = new GuidUdi("document", two) }]);
        Directory.CreateDirectory(Path.Combine(export.Folder!, "media", "ef56"));
        File.WriteAllText(Path.Combine(export.Folder!, "media", "ef56", "_names.json"), "");
        A.Get<SyncPackService>().ExportMedia(export);
        Assert.Single(Directory.GetFiles(export.Folder!, "*.png", SearchOption.AllDirectories));
        A.Get<SyncPackService>().RemoveProcessingFiles(export);

        // PackMedia zips the media a receiving site asked for by key.
        using var packed = A.Get<SyncPackService>().PackMedia(Request(A), [two]);

        var import = Request(B);
        Unpack(B, import, A.Get<SyncPackService>().PackExport(export));
        Unpack(B, import, packed);
        B.Get<SyncPackService>().ImportMedia(import);

        Assert.Equal("one", Read(B, "wwwroot/media/ef56/one.png"));
        Assert.Equal("two", Read(B, "wwwroot/media/ef57/two.png"));
    }

    [Fact]
    public void PickedMediaAndLinkedPagesTravelWithAPage()
    {
        Write(A, "wwwroot/media/li01/picked.png", "picked");
        var photo = AddMedia(A, "Picked", "/media/li01/picked.png");
        var strings = A.Get<IShortStringHelper>();
        var type = new ContentType(strings, -1) { Alias = "linking", Name = "Linking" };
        foreach (var (alias, editor) in new[] { ("photo", Constants.PropertyEditors.Aliases.MediaPicker), ("link", Constants.PropertyEditors.Aliases.ContentPicker) })
        {
            var dataType = SmallSite.NewDataType(editor, alias);
            A.Get<IDataTypeService>().Save(dataType);
            type.AddPropertyType(new PropertyType(strings, dataType, alias));
        }
        A.Get<IContentTypeService>().Save(type);
        var content = A.Get<IContentService>();
        var other = new Content("Other", -1, type);
        content.Save(other);
        var page = new Content("Linking", -1, type);
        page.SetValue("photo", new GuidUdi("media", photo).ToString());
        page.SetValue("link", other.GetUdi().ToString());
        content.Save(page);

        var export = Request(A);
        export.HandlerSet = "Default";
        export.Items = [new SyncItem(DependencyFlags.IncludeAll) { Name = "Linking", Udi = page.GetUdi() }];
        Assert.True(A.Get<SyncDependencyService>().GetDependencies(export).Success);

        var linked = A.Get<SyncPackFileService>().LoadDependencies(export.Folder!).Where(x => x.Flags == DependencyFlags.IncludeLinked);
        Assert.Equal([new GuidUdi("media", photo), other.GetUdi()], linked.Select(x => x.Udi));
        A.Get<SyncPackService>().ExportMedia(export);
        Assert.Equal("picked", File.ReadAllText(Assert.Single(Directory.GetFiles(export.Folder!, "*.png", SearchOption.AllDirectories))));
    }

    [Fact]
    public void PackInlineMediaCarriesFilesWithNoMediaItem()
    {
        Write(A, "wwwroot/media/inline/x.png", "inline");

        using var zip = A.Get<SyncPackService>().PackInlineMedia(Request(A), ["/media/inline/x.png"]);
        var import = Request(B);
        Unpack(B, import, zip);
        B.Get<SyncPackService>().ImportMedia(import);

        Assert.Equal("inline", Read(B, "wwwroot/media/inline/x.png"));
    }

    [Fact]
    public void InlineMediaItemsReportedOnTheOtherSiteArePackedToTheSamePaths()
    {
        Write(A, "wwwroot/media/in1/new.png", "new");
        Write(A, "wwwroot/media/in2/changed.png", "changed");
        Write(A, "wwwroot/media/in3/same.png", "same");
        Write(B, "wwwroot/media/in2/changed.png", "old");
        Write(B, "wwwroot/media/in3/same.png", "same");

        // site a: the pack names the files as "media-file" items; the add-on keeps their handler
        // off in "Default", on in its Restore set.
        var export = Request(A);
        export.HandlerSet = uSyncRestorePoints.HandlerSet;
        A.Get<SyncPackFileService>().SaveDependencies(export.Folder!, new[] { "/media/in1/new.png", "/media/in2/changed.png", "/media/in3/same.png" }
            .Select(x => new uSyncDependency { Name = x, Udi = new StringUdi("media-file", x) }));
        Assert.Equal(3, A.Get<SyncPackService>().ExportItems(export).Actions.Count(x => x.Success));

        // site b reports a page at a time; what differs is listed by its path.
        var import = Request(B);
        import.HandlerSet = uSyncRestorePoints.HandlerSet;
        import.PageSize = 1;
        Unpack(B, import, A.Get<SyncPackService>().PackExport(export));
        var changes = PackSites.RunPaged(import, B.Get<SyncPackService>().ReportChanges).SelectMany(x => x.Actions)
            .ToDictionary(x => x.Name, x => x.Change);
        Assert.Equal([ChangeType.Import, ChangeType.Update, ChangeType.NoChange], new[] { "new", "changed", "same" }.Select(x => changes.Single(c => c.Key.EndsWith(x + ".png")).Value));
        var inline = B.Get<SyncPackService>().GetInlineMediaFiles(import.Folder!);
        Assert.Equal(["media/in1/new.png", "media/in2/changed.png"], inline.Order());

        using var zip = A.Get<SyncPackService>().PackInlineMedia(Request(A), inline);
        Unpack(B, import, zip);
        import.PageNumber = 0;
        PackSites.RunPaged(import, B.Get<SyncPackService>().ImportMedia);

        Assert.Equal("new", Read(B, "wwwroot/media/in1/new.png"));
        Assert.Equal("changed", Read(B, "wwwroot/media/in2/changed.png"));
    }

    [Theory]
    [InlineData("Default", true)] // the add-on turns the handler off in "Default"
    [InlineData("Restore", false)] // no such file under the media folder
    public void MediaFileItemsAreNotExportedWithTheHandlerOffOrNoFile(string set, bool fileThere)
    {
        if (fileThere) Write(A, $"wwwroot/media/{set}/pic.png", "pic");
        var export = Request(A);
        export.HandlerSet = set;
        A.Get<SyncPackFileService>().SaveDependencies(export.Folder!, [new uSyncDependency { Name = "pic", Udi = new StringUdi("media-file", $"/media/{set}/pic.png") }]);

        var actions = A.Get<SyncPackService>().ExportItems(export).Actions;

        Assert.DoesNotContain(actions, x => x.Success);
        Assert.False(Directory.Exists(Path.Combine(export.Folder!, "uSync", "mediaFile")));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ChangedFilesMoveFromOneSiteToTheOther(bool system)
    {
        var folder = system ? "App_Plugins/Pack" : "wwwroot/pack";
        Write(A, $"{folder}/same.css", "same");
        Write(A, $"{folder}/changed.css", "new");
        Write(A, $"{folder}/sub/added.js", "added");
        Write(B, $"{folder}/same.css", "same");
        Write(B, $"{folder}/changed.css", "old");

        var options = new SyncPackOptions { IncludeFileHash = !system, IncludeSystemFileHash = system };
        var fileOptions = new SyncPackFileOptions { Folders = ["~/" + folder] };
        var pack = A.Get<SyncPackService>();
        var export = Request(A, options);
        Assert.True((system ? pack.GenerateSystemFileHash(export, fileOptions) : pack.GenerateFileHash(export, fileOptions)).Success);

        // site b: what differs
        var import = Request(B, options);
        Unpack(B, import, pack.PackExport(export));
        var report = system ? B.Get<SyncPackService>().ReportSystemChanges(import) : B.Get<SyncPackService>().ReportWebsiteFileChanges(import);
        var required = report.Actions.Select(x => x.Name).Order().ToList();
        Assert.Equal([$"{folder}/changed.css", $"{folder}/sub/added.js"], required);

        // site a packs what b asked for; b writes it into the site
        using var files = system ? pack.PackSystemFiles(Request(A), required) : pack.PackWebsiteFiles(Request(A), required);
        Unpack(B, import, files);
        var imported = system ? B.Get<SyncPackService>().ImportSystemFiles(import) : B.Get<SyncPackService>().ImportWebsiteFiles(import);

        Assert.Equal(2, imported.Total);
        Assert.Equal("new", Read(B, $"{folder}/changed.css"));
        Assert.Equal("added", Read(B, $"{folder}/sub/added.js"));
    }

    [Fact]
    public void WebsiteFilesArePackedOnePageAtATime()
    {
        string[] files = ["wwwroot/paged/one.css", "wwwroot/paged/two.css", "wwwroot/paged/three.css"];
        foreach (var file in files) Write(A, file, Path.GetFileName(file));
        var import = Request(B);
        B.Get<SyncPackFileService>().SaveRequiredFiles(import.Folder!, "files.config", files);

        // a caller pages until there is no zip: one file a page.
        var request = Request(A);
        request.PageSize = 1;
        for (; A.Get<SyncPackService>().PackWebsiteFiles(request, files) is { } zip; request.PageNumber++)
        {
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Read, true))
                Assert.Equal(files[request.PageNumber], Assert.Single(archive.Entries).FullName);
            Unpack(B, import, zip);
        }

        Assert.Equal(files.Length, request.PageNumber);
        B.Get<SyncPackService>().ImportWebsiteFiles(import);
        Assert.Equal(files.Select(Path.GetFileName), files.Select(x => Read(B, x)));
    }

    /// <summary>
    ///  every replacement is made in the pack's copy of a view, the site's own view is left as it
    ///  is, and the pack then differs from the site in that view alone.
    /// </summary>
    [Fact]
    public void ExportedViewsTakeTheReplacementsInThePackOnly()
    {
        Write(A, "Views/swap/page.cshtml", "<title>Alpha</title><h1>Beta</h1>");
        Write(A, "Views/swap/plain.cshtml", "plain");
        var folder = Request(A).Folder!;

        A.Get<SyncPackService>().ExportFiles(folder, new SyncPackFileOptions { Folders = ["~/Views/swap"], Replacements = ["(<title>)Alpha", "(<h1>)Beta"] });

        Assert.Equal("<title>{siteName}</title><h1>{siteName}</h1>", File.ReadAllText(Path.Combine(folder, "Views", "swap", "page.cshtml")));
        Assert.Equal("<title>Alpha</title><h1>Beta</h1>", Read(A, "Views/swap/page.cshtml"));
        Assert.EndsWith(Path.Combine("Views", "swap", "page.cshtml"), Assert.Single(A.Get<SyncPackFileService>().CalculateChangedFiles(folder, ["Views"])));
    }

    [Fact]
    public void HashReportsOnlyChangedFilesAndAppliesExclusions()
    {
        Write(A, "Views/rules/kept.cshtml", "kept");
        Write(A, "Views/rules/edited.cshtml", "before");
        Write(A, "Views/rules/skip.map", "skipped");

        var options = new SyncPackOptions { IncludeFileHash = true };
        var request = Request(A, options);
        A.Get<SyncPackService>().GenerateFileHash(request, new SyncPackFileOptions { Folders = ["~/Views/rules"], Exclusions = [@"\.map$"] });

        var hashed = XElement.Load(Path.Combine(request.Folder!, "files.config")).Descendants("file").Select(x => x.Attribute("path")!.Value);
        Assert.Equal(["Views/rules/edited.cshtml", "Views/rules/kept.cshtml"], hashed.Order());

        Write(A, "Views/rules/edited.cshtml", "after");
        Write(A, "Views/rules/skip.map", "changed too");
        var report = A.Get<SyncPackService>().ReportWebsiteFileChanges(request);

        Assert.Equal(["Views/rules/edited.cshtml"], report.Actions.Select(x => x.Name));
    }

    [Fact]
    public void ImportLeavesOutTheSystemExclusions()
    {
        var request = Request(B);
        Write(B, Path.Combine(request.Folder!, "App_Plugins/uSync/own.js"), "theirs");
        Write(B, Path.Combine(request.Folder!, "App_Plugins/Other/lib.js"), "theirs");
        B.Get<SyncPackFileService>().SaveRequiredFiles(request.Folder!, "system.config", ["App_Plugins/uSync/own.js", "App_Plugins/Other/lib.js"]);

        B.Get<SyncPackService>().ImportSystemFiles(request);

        Assert.Equal("(missing)", Read(B, "App_Plugins/uSync/own.js"));
        Assert.Equal("theirs", Read(B, "App_Plugins/Other/lib.js"));
    }

    [Fact]
    public void UnpackRefusesEntriesOutsideTheTarget()
    {
        var target = Path.Combine(B.Root, "unzip", Guid.NewGuid().ToString("N"));
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            foreach (var name in new[] { "../outside.txt", "ok/inside.txt", "/rooted.txt" })
            {
                using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                writer.Write(name);
            }
        }

        B.Get<SyncPackFileService>().UnpackStream(Path.Combine(target, "in.zip"), zip);

        Assert.False(File.Exists(Path.Combine(target, "..", "outside.txt")));
        Assert.Equal("ok/inside.txt", File.ReadAllText(Path.Combine(target, "ok", "inside.txt")));
        Assert.Equal("/rooted.txt", File.ReadAllText(Path.Combine(target, "rooted.txt")));
        Assert.Equal(["inside.txt", "rooted.txt"], Directory.GetFiles(target, "*", SearchOption.AllDirectories).Select(Path.GetFileName).Order());
    }
}
