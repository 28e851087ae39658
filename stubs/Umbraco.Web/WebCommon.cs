// Stand-in for Umbraco 13's Umbraco.Cms.Web.Common (not served on NuGet): the plugin-controller
// area attribute, the pipeline filters, the area routes and the query-string model binder.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;

namespace Umbraco.Cms.Web.Common.Attributes
{
    /// <summary>A plugin controller sits in its own MVC area.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginControllerAttribute : AreaAttribute
    {
        public PluginControllerAttribute(string areaName) : base(areaName) => AreaName = areaName;

        public string AreaName { get; }
    }
}

namespace Umbraco.Cms.Web.Common.ApplicationBuilder
{
    /// <summary>A named filter whose endpoints are mapped when the Umbraco pipeline is built.</summary>
    public class UmbracoPipelineFilter
    {
        public UmbracoPipelineFilter(string name) => Name = name;

        public string Name { get; }

        public Action<IApplicationBuilder>? Endpoints { get; set; }
    }

    public class UmbracoPipelineOptions
    {
        public IList<UmbracoPipelineFilter> PipelineFilters { get; } = new List<UmbracoPipelineFilter>();

        public void AddFilter(UmbracoPipelineFilter filter) => PipelineFilters.Add(filter);
    }
}

namespace Umbraco.Cms.Web.Common.Routing
{
    public interface IAreaRoutes
    {
        void CreateRoutes(IEndpointRouteBuilder endpoints);
    }
}

namespace Umbraco.Cms.Web.Common.ModelBinders
{
    /// <summary>Binds the request's query string as a form collection.</summary>
    public class HttpQueryStringModelBinder : IModelBinder
    {
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            var query = bindingContext.HttpContext.Request.Query;
            bindingContext.Result = ModelBindingResult.Success(
                new FormCollection(query.ToDictionary(x => x.Key, x => x.Value)));
            return Task.CompletedTask;
        }
    }
}

namespace Umbraco.Extensions
{
    using System.Linq.Expressions;
    using System.Reflection;

    public static class LinkGeneratorExtensions
    {
        /// <summary>
        ///  the base url of a back-office api controller (its route up to the action), found by
        ///  asking the routing for the url of the method in the expression.
        /// </summary>
        public static string? GetUmbracoApiServiceBaseUrl<T>(this LinkGenerator linkGenerator, Expression<Func<T, object>> methodSelector)
        {
            var body = methodSelector.Body is UnaryExpression unary ? unary.Operand : methodSelector.Body;
            var action = ((MethodCallExpression)body).Method.Name;
            var area = typeof(T).GetCustomAttribute<Umbraco.Cms.Web.Common.Attributes.PluginControllerAttribute>()?.AreaName ?? string.Empty;
            var controller = typeof(T).Name[..^"Controller".Length];
            var url = linkGenerator.GetPathByAction(action, controller, new { area });
            return url?[..(url.Length - action.Length)];
        }
    }
}
