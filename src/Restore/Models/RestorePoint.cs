/*
 * Restore point metadata as read from the restore file inside each archive. Json.NET maps it using
 * camelCase property names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using System;

namespace uSync.Expansions.Core.Restore.Models;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class RestorePoint
{
    public int Id { get; set; }
    public Guid Key { get; set; }
    public string? MachineId { get; set; }
    public string? MachineName { get; set; }
    public string? Name { get; set; }
    public string? Action { get; set; }

    public string? User { get; set; }
    public DateTime Created { get; set; }
}
