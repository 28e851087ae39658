// Stand-in for Umbraco 13's Umbraco.Cms.Web.BackOffice (not served on NuGet): the authorized
// back-office API controllers, routed at umbraco/backoffice/{area}/{controller}/{action}, and the
// tree controller base with its attribute.
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Trees;

namespace Umbraco.Cms.Web.BackOffice.Controllers
{
    /// <summary>A back-office api controller: signed-in back-office users only.</summary>
    [ApiController]
    [Route("umbraco/backoffice/[area]/[controller]/[action]")]
    [Authorize(Policy = "BackOfficeAccess")]
    public abstract class UmbracoAuthorizedApiController : ControllerBase
    {
    }

    /// <summary>A back-office api controller that talks JSON (Newtonsoft).</summary>
    public abstract class UmbracoAuthorizedJsonController : UmbracoAuthorizedApiController
    {
    }
}

namespace Umbraco.Cms.Web.BackOffice.Trees
{
    using Umbraco.Cms.Web.BackOffice.Controllers;

    [AttributeUsage(AttributeTargets.Class)]
    public class TreeAttribute : Attribute
    {
        public TreeAttribute(string sectionAlias, string treeAlias)
        {
            SectionAlias = sectionAlias;
            TreeAlias = treeAlias;
        }

        public string SectionAlias { get; }

        public string TreeAlias { get; }

        public TreeUse TreeUse { get; set; } = TreeUse.Main;
    }

    public abstract class TreeController : UmbracoAuthorizedApiController
    {
        protected TreeController(ILocalizedTextService localizedTextService, UmbracoApiControllerTypeCollection umbracoApiControllerTypeCollection, IEventAggregator eventAggregator)
        {
        }

        protected abstract ActionResult<TreeNodeCollection?>? GetTreeNodes(string id, FormCollection queryStrings);

        protected abstract ActionResult<MenuItemCollection?>? GetMenuForNode(string id, FormCollection queryStrings);
    }
}
