/*
 * Handles a processing request asynchronously and returns its response.
 */
using uSync.Expansions.Core.Processing.Models;

namespace uSync.Expansions.Core.Processing.Services;

public interface ISyncProcessingService
{
    Task<SyncProcessingResponse> Process(SyncProcessingRequest request);
}
