/*
 * Runs one step of a multi-step processing job per call, choosing a strategy, action and step from
 * the request's aliases. The response's Next tells the caller what to send on the following call.
 * The caller loops, feeding each Next back as the request's Action. Paging continues within a step
 * until the step reports completion, then moves to the next step, then the next action, until
 * Complete is set. Notifications are published before and after each step and on final completion.
 * Any exception becomes a failed response rather than being thrown.
 */
using Microsoft.Extensions.Logging;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Events;

using uSync.Expansions.Core.Processing.Extensions;
using uSync.Expansions.Core.Processing.Models;
using uSync.Expansions.Core.Processing.Notifications;
using uSync.Expansions.Core.Processing.Strategy;

namespace uSync.Expansions.Core.Processing.Services;

internal class SyncProcessingService : ISyncProcessingService
{
    private readonly ILogger<SyncProcessingService> _logger;
    private readonly SyncProcessingStrategyCollection _strategies;
    private readonly IEventAggregator _eventAggregator;

    public SyncProcessingService(
        SyncProcessingStrategyCollection strategies,
        IEventAggregator eventAggregator,
        ILogger<SyncProcessingService> logger)
    {
        _strategies = strategies;
        _eventAggregator = eventAggregator;
        _logger = logger;
    }

    /// <summary>
    ///  Main entry point, wraps the inner process in a try catch.
    /// </summary>
    public async Task<SyncProcessingResponse> Process(SyncProcessingRequest request)
    {
        try
        {
            return await ProcessInternal(request);
        }
        catch (Exception ex)
        {
            // Every read here is null-conditional because the failure may have come from a null or
            // incomplete request. The Id used in the notification and the response falls back to
            // Guid.Empty in the same way.
            _logger.LogError(ex, "Error processing message {strategy} {action}-{step} ({subStep}) {page}",
                request?.Strategy ?? "(blank)",
                request?.Action?.Alias ?? "",
                request?.Action?.Step ?? "",
                request?.Action?.SubStep ?? "",
                request?.Action?.Page ?? 0);

            _eventAggregator.Publish(new SyncProcessingErrorNotification(request?.Id ?? Guid.Empty, ex.Message));

            return new SyncProcessingResponse(request?.Id ?? Guid.Empty, false) { Message =  ex.Message } ;
        }
    }

    /// <summary>
    ///  Actual processing.
    /// </summary>
    private async Task<SyncProcessingResponse> ProcessInternal(SyncProcessingRequest request)
    {
        // The strategy is matched by alias ignoring case; an unknown alias throws, and Process
        // turns that into a failed response.
        var strategy = _strategies.Find(request.Strategy)
            ?? throw new ArgumentException("Cannot find strategy " + request.Strategy);

        // A new Id is assigned on the first call so that every notification for this job carries
        // one shared Id.
        if (request.Id == Guid.Empty) request.Id = Guid.NewGuid();

        var action = strategy.GetAction(request.Action?.Alias)
            ?? throw new InvalidOperationException("action " + (request.Action?.Alias ?? "(Blank)"));

        // On the first call request.Action is null, so the step alias passed is null; the step
        // returned is then written back as the starting step below.
        var step = action.GetStep(request.Action?.Step);

        // this allows us to just start things off. And pass around a very small request
        if (request.Action == null)
            request.Action = new SyncProcessingRequestAction
            {
                Alias = action.Alias,
                Step = step.Alias,
                Page = 0,
                PageSize = SyncProcessing.DefaultPageSize
            };

        // ---

        _eventAggregator.Publish(new SyncProcessingStepStartingNotification(request.Id, action, step, "", request.Action.Page));

        // A failed attempt throws so that logging, the error notification and the failed response
        // all come from the catch in Process.
        var attempt = await step.Process(request);
        if (!attempt.Success)
            throw new Exception("Step Failed : " + action.Alias + " " + step.Alias);

        _eventAggregator.Publish(new SyncProcessingStepCompletedNotification(request.Id, action, step, attempt.Result.Message, request.Action.Page));

        // ---

        var result = new SyncProcessingResponse(attempt.Result.Id, true)
        {
            Message = attempt.Result.Message,
            Results = attempt.Result.Results,
            Next = SyncProcessingRequestAction.Clone(request.Action, attempt.Result.NextSubStep),
            Options = attempt.Result.Options
        };

        // --- 

        if (attempt.Result.StepComplete)
        {
            // Finishing a step always restarts paging at 0 for whatever runs next.
            result.Next.Page = 0;

            var nextStep = action.FindNextStep(step.Alias);
            if (nextStep == null)
            {
                // When the action has no further step, the job moves to the first step of the next
                // action; when there is no next action, the whole job is finished.
                var nextAction = strategy.FindNextAction(action.Alias);
                if (nextAction == null)
                {
                    _eventAggregator.Publish(new SyncProcessingCompletedNotification(request.Id, attempt.Result.ProducedReport, attempt.Result.HasChanges, step, attempt.Result.Message));
                    result.Complete = true;
                    return result;
                }

                result.Next.Alias = nextAction.Alias;
                result.Next.Step = nextAction.FirstStep()?.Alias;
            }
            else
            {
                result.Next.Alias = action.Alias;
                result.Next.Step = nextStep.Alias;
            }
        }
        else if (attempt.Result.ResetPaging)
        {
            result.Next.Page = 0;
        }
        else
        {
            // Otherwise the same step continues on its next page, for example page 2 becomes page
            // 3.
            result.Next.Page++;
        }

        return result;
    }
}
