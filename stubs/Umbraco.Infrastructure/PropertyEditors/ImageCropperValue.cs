// Stand-in for Umbraco 13's ImageCropperValue (in Umbraco.Infrastructure, not served on NuGet):
// the image cropper's JSON value; the add-on reads only the file path under "src".
namespace Umbraco.Cms.Core.PropertyEditors.ValueConverters;

public class ImageCropperValue
{
    public string? Src { get; set; }
}
