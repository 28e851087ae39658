using Microsoft.AspNetCore.Http;

using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace uSync.Expansions.Core.Physical;

// customize the stream provider to get a usable name for saving the file
public class CustomMultipartFormDataStreamProvider(string path) : MultipartFormDataStreamProvider(path)
{
    /// <summary>
    /// Saves each upload under a random name, so the client's file name is not used for the path
    /// and two uploads do not overwrite each other.
    /// </summary>
    public override string GetLocalFileName(HttpContentHeaders headers) => Path.GetRandomFileName();
}
