/*
 * Translates between the queue processor's step types and the pack types used when restoring a
 * backup. Paging and the current sub-step go into the pack request; a missing Action gives page 0,
 * a page size of 25 and no sub-step folder. The pack's completion flag, paging reset and next
 * folder come back as the step response.
 */
using uSync.Expansions.Core.Processing.Models;

namespace uSync.Expansions.Core.Restore.Extensions;
internal static class SyncProcessingExtensions
{
    /// <summary>
    ///  Convert the request for the queueprocessor to a sync packing request for restoring a backup
    /// </summary>
    public static SyncPackRequest ToSyncPackRequest(this SyncProcessingRequest request, string folder, string handlerSet, string handlerGroup)
        => new()
        {
            Folder = folder,
            RequestId = request.Id,
            HandlerSet = handlerSet,
            HandlerGroup = handlerGroup,
            PageNumber = request.Action?.Page ?? 0,
            PageSize = request.Action?.PageSize ?? 25,
            HandlerFolder = request.Action?.SubStep ?? string.Empty
        };

    /// <summary>
    /// AllPagesProcessed becomes the step's completion argument, and NextFolder becomes the
    /// sub-step the processor moves to next.
    /// </summary>
    public static SyncProcessingStepResponse ToStepResponse(this SyncPackResponse response, SyncProcessingRequest request)
        => new(request, response.AllPagesProcessed)
        {
            Message = response.Message,
            ResetPaging = response.ResetPaging,
            NextSubStep = response.NextFolder
        };

}
