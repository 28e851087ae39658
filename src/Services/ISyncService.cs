using System.Collections.Generic;

using Umbraco.Cms.Core.Models;

namespace uSync.Expansions.Core.Services
{
	/// <summary>
	///  Base interface for database services
	/// </summary>
	public interface ISyncService<TModel> where TModel : class
	{
		/// <summary>
		/// Ensure the licence is correct.
		/// </summary>
		/// <remarks>
		/// we peform licence operations elsewhere, but
		/// the expansions have the ability to validate the licencing
		/// and craete static accessors
		/// </remarks>
		void EnsureLicence();

		/// <summary>
		/// Are we Licenced
		/// </summary>
		bool IsLicenced();

		/// <summary>
		/// Get an item by its id
		/// </summary>
		TModel Get(int id);

		/// <summary>
		/// save an item.
		/// </summary>
		TModel Save(TModel item);

		/// <summary>
		/// Delete an item.
		/// </summary>
		void Delete(int id);

		/// <summary>
		/// Get all the items.
		/// </summary>
		IEnumerable<TModel> GetAll(params int[] ids);

		/// <summary>
		/// Get a page of all the items.
		/// </summary>
		PagedResult<TModel> GetAllPaged(int page, int pageSize, params int[] ids);

		/// <summary>
		/// Count.
		/// </summary>
		int Count();
	}
}
