// Stand-in for Umbraco 13's FileService: the IFileService members that nothing here calls.
// Generated from the interface by reflection; each one throws NotSupportedException.
#nullable disable

namespace Stubs.Services;

public partial class InMemoryFileService : global::Umbraco.Cms.Core.Services.IFileService
{
    global::System.Collections.Generic.IEnumerable<string> global::Umbraco.Cms.Core.Services.IFileService.GetPartialViewSnippetNames(string[] filterNames) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IFileService.CreatePartialViewFolder(string folderPath) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IFileService.CreatePartialViewMacroFolder(string folderPath) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IFileService.DeletePartialViewFolder(string folderPath) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IFileService.DeletePartialViewMacroFolder(string folderPath) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IPartialView> global::Umbraco.Cms.Core.Services.IFileService.GetPartialViews(string[] names) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IPartialView global::Umbraco.Cms.Core.Services.IFileService.GetPartialView(string path) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IPartialView global::Umbraco.Cms.Core.Services.IFileService.GetPartialViewMacro(string path) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<global::Umbraco.Cms.Core.Models.IPartialView> global::Umbraco.Cms.Core.Services.IFileService.CreatePartialView(global::Umbraco.Cms.Core.Models.IPartialView partialView, string snippetName, int? userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<global::Umbraco.Cms.Core.Models.IPartialView> global::Umbraco.Cms.Core.Services.IFileService.CreatePartialViewMacro(global::Umbraco.Cms.Core.Models.IPartialView partialView, string snippetName, int? userId) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IFileService.DeletePartialView(string path, int? userId) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IFileService.DeletePartialViewMacro(string path, int? userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<global::Umbraco.Cms.Core.Models.IPartialView> global::Umbraco.Cms.Core.Services.IFileService.SavePartialView(global::Umbraco.Cms.Core.Models.IPartialView partialView, int? userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<global::Umbraco.Cms.Core.Models.IPartialView> global::Umbraco.Cms.Core.Services.IFileService.SavePartialViewMacro(global::Umbraco.Cms.Core.Models.IPartialView partialView, int? userId) => throw new global::System.NotSupportedException();

    global::System.IO.Stream global::Umbraco.Cms.Core.Services.IFileService.GetPartialViewFileContentStream(string filepath) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IFileService.SetPartialViewFileContent(string filepath, global::System.IO.Stream content) => throw new global::System.NotSupportedException();

    long global::Umbraco.Cms.Core.Services.IFileService.GetPartialViewFileSize(string filepath) => throw new global::System.NotSupportedException();

    global::System.IO.Stream global::Umbraco.Cms.Core.Services.IFileService.GetPartialViewMacroFileContentStream(string filepath) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IFileService.SetPartialViewMacroFileContent(string filepath, global::System.IO.Stream content) => throw new global::System.NotSupportedException();

    long global::Umbraco.Cms.Core.Services.IFileService.GetPartialViewMacroFileSize(string filepath) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IStylesheet> global::Umbraco.Cms.Core.Services.IFileService.GetStylesheets(string[] paths) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IStylesheet global::Umbraco.Cms.Core.Services.IFileService.GetStylesheet(string path) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IFileService.SaveStylesheet(global::Umbraco.Cms.Core.Models.IStylesheet stylesheet, int? userId) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IFileService.DeleteStylesheet(string path, int? userId) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IFileService.CreateStyleSheetFolder(string folderPath) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IFileService.DeleteStyleSheetFolder(string folderPath) => throw new global::System.NotSupportedException();

    global::System.IO.Stream global::Umbraco.Cms.Core.Services.IFileService.GetStylesheetFileContentStream(string filepath) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IFileService.SetStylesheetFileContent(string filepath, global::System.IO.Stream content) => throw new global::System.NotSupportedException();

    long global::Umbraco.Cms.Core.Services.IFileService.GetStylesheetFileSize(string filepath) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IScript> global::Umbraco.Cms.Core.Services.IFileService.GetScripts(string[] names) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IScript global::Umbraco.Cms.Core.Services.IFileService.GetScript(string name) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IFileService.SaveScript(global::Umbraco.Cms.Core.Models.IScript script, int? userId) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IFileService.DeleteScript(string path, int? userId) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IFileService.CreateScriptFolder(string folderPath) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IFileService.DeleteScriptFolder(string folderPath) => throw new global::System.NotSupportedException();

    global::System.IO.Stream global::Umbraco.Cms.Core.Services.IFileService.GetScriptFileContentStream(string filepath) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IFileService.SetScriptFileContent(string filepath, global::System.IO.Stream content) => throw new global::System.NotSupportedException();

    long global::Umbraco.Cms.Core.Services.IFileService.GetScriptFileSize(string filepath) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<global::Umbraco.Cms.Core.Services.OperationResult<global::Umbraco.Cms.Core.Services.OperationResultType, global::Umbraco.Cms.Core.Models.ITemplate>> global::Umbraco.Cms.Core.Services.IFileService.CreateTemplateForContentType(string contentTypeAlias, string contentTypeName, int userId) => throw new global::System.NotSupportedException();

    global::System.IO.Stream global::Umbraco.Cms.Core.Services.IFileService.GetTemplateFileContentStream(string filepath) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IFileService.SetTemplateFileContent(string filepath, global::System.IO.Stream content) => throw new global::System.NotSupportedException();

    long global::Umbraco.Cms.Core.Services.IFileService.GetTemplateFileSize(string filepath) => throw new global::System.NotSupportedException();

    string global::Umbraco.Cms.Core.Services.IFileService.GetPartialViewMacroSnippetContent(string snippetName) => throw new global::System.NotSupportedException();

    string global::Umbraco.Cms.Core.Services.IFileService.GetPartialViewSnippetContent(string snippetName) => throw new global::System.NotSupportedException();
}
