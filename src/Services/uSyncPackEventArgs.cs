/*
 * Event data holding a sync pack request, plus a Cancel flag and an optional message giving the
 * reason.
 */
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;


using Newtonsoft.Json;

namespace uSync.Expansions.Core.Services;

public class uSyncPackEventArgs
{
    public bool Cancel { get; set; }
    public string? CancellationMessage { get; set; }
    public SyncPackRequest? Request { get; set; }
}
