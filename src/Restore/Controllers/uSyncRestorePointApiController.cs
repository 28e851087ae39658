/*
 * Authorized back-office API for restore points, routed under the uSync plugin area. Create,
 * Report and Restore queue work through the restore point service, tag it with the current
 * back-office user's name, and return the Guid the service gives back. An unsuccessful attempt
 * rethrows the service's exception to the caller. Restore, Remove, GetAll and Scan also require
 * the TreeAccessuSync policy. The other actions need only an authorized back-office user.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using System;
using System.Collections.Generic;
using System.Linq;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Security;
using Umbraco.Cms.Web.BackOffice.Controllers;
using Umbraco.Cms.Web.Common.Attributes;

using uSync.BackOffice;
using uSync.Expansions.Core.Restore.Models;
using uSync.Expansions.Core.Restore.Services;

namespace uSync.Expansions.Core.Restore.Controllers;

[PluginController("uSync")]
public class uSyncRestorePointApiController(
    ISyncRestorePointService restorePointService,
    IBackOfficeSecurityAccessor backOfficeSecurityAccessor) : UmbracoAuthorizedApiController
{
    private readonly ISyncRestorePointService _restorePointService = restorePointService;
    private readonly IBackOfficeSecurityAccessor _backOfficeSecurityAccessor = backOfficeSecurityAccessor;

    [HttpGet]
    public bool GetApi() => true;


    [HttpPost]
    public Guid Create(RestorePointCreateRequest request)
    {
        var user = GetCurrentUser();
        // A fresh Guid is made here for each create request and passed to the service along with
        // the request fields.
        var created = _restorePointService.QueueCreate(Guid.NewGuid(), request.Name, request.Source, request.IncludeMedia, user);
        // Throwing the captured exception turns a failed queue attempt into an error response
        // instead of an empty Guid.
        if (!created.Success) throw created.Exception!;

        return created.Result;
    }

    [HttpPost]
    public Guid Report(RestorePointRestoreRequest request)
    {
        var user = GetCurrentUser();
        var restore = _restorePointService.QueueReport(request.Id, user);
        if (!restore.Success) throw restore.Exception!;

        return restore.Result;
    }


    [HttpPost]
    [Authorize(Policy = "TreeAccessuSync")]
    public Guid Restore(RestorePointRestoreRequest request)
    {
        var user = GetCurrentUser();
        // CreatePreRestore is passed straight through to the service along with the restore point
        // id.
        var restore = _restorePointService.QueueRestore(request.Id, request.CreatePreRestore, user);
        if (!restore.Success) throw restore.Exception!;

        return restore.Result;
    }

    [HttpGet]
    public void Clean(Guid id) => _restorePointService.CleanRestoreTemp(id);


    [HttpGet]
    public IEnumerable<uSyncAction> GetReport(Guid id)
        =>  _restorePointService.GetReportActions(id);

    [HttpGet]
    [Authorize(Policy = "TreeAccessuSync")]
    public void Remove(Guid id) => _restorePointService.DeleteByKey(id);

    [HttpGet]
    [Authorize(Policy = "TreeAccessuSync")]
    public IEnumerable<RestorePoint> GetAll()
        => _restorePointService.GetAll().OrderByDescending(x => x.Created);

    [HttpGet]
    [Authorize(Policy = "TreeAccessuSync")]
    public Dictionary<string,int> Scan()
    {
        // The two counts from Scan are returned under the keys "added" and "removed".
        var (added, removed) = _restorePointService.Scan();
        return new Dictionary<string, int>
        {
            { "added", added },
            { "removed", removed },
        };
    }

    /// <summary>
    /// Assumes a signed-in back-office user; if the security object or the user is null, the
    /// dereference throws.
    /// </summary>
    private string GetCurrentUser()
        => _backOfficeSecurityAccessor.BackOfficeSecurity!.CurrentUser!.Username;


    /// <summary>
    /// The request bodies bind from camelCase JSON, for example
    /// {"name":"x","source":"y","includeMedia":true}.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class RestorePointCreateRequest
    {
        public string? Name { get; set; }
        public string? Source { get; set; }
        public bool IncludeMedia { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class RestorePointRestoreRequest
    {
        public Guid Id { get; set; }
        public bool CreatePreRestore { get; set; }
    }

}
