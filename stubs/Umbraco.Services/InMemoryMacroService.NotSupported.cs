// Stand-in for Umbraco 13's MacroService: the IMacroService members that nothing here calls.
// Generated from the interface by reflection; each one throws NotSupportedException.
#nullable disable

namespace Stubs.Services;

public partial class InMemoryMacroService : global::Umbraco.Cms.Core.Services.IMacroService
{
    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMacro> global::Umbraco.Cms.Core.Services.IMacroService.GetAll(string[] aliases) => throw new global::System.NotSupportedException();
}
