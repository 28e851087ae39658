/*
 * Keeps a local trial licence in Umbraco's key-value store as JSON, guarded by a hash computed
 * over the trial's own fields. Loading returns a valid trial only if the stored hash matches a
 * freshly computed one. Saving creates a trial only when none is stored. Validate and RemoteCheck
 * return the licence unchanged.
 */
using Newtonsoft.Json;

using Umbraco.Cms.Core.Services;

namespace uSync.Expansions.Core.Licencing.Checkers;

public sealed class TrialLicenceChecker : ILicenceChecker
{
	private readonly IKeyValueService _keyValueService;

	public TrialLicenceChecker(IKeyValueService keyValueService) => _keyValueService = keyValueService;

    private LicenceData? LoadTrial()
	{
		try
		{
			// Drops the last dot segment, so "9.0.0" gives "9.0" and the store key becomes
			// usx_usynccomplete_9.0.
			var version = "9.0.0".Substring(0, "9.0.0".LastIndexOf('.'));
			var key = $"usx_uSyncComplete_{version}".ToLower();

			var licenseValue = _keyValueService.GetValue(key);
			if (licenseValue == null) return null;

			var license = JsonConvert.DeserializeObject<SyncLicence>(licenseValue);
			var hash = license.Key;

			// The stored hash must equal one recomputed from the stored fields; otherwise the
			// trial counts as absent.
			if ("uSyncComplete".HashTrialInfo("9.0.0", license) != hash)
				return null;

			return new LicenceData(string.Empty, string.Empty, license.expires)
			{
				IsTrial = true,
				IsValid = true
			};

		}
		catch { }

		return null;
	}

	internal void SaveTrial()
	{
		if (LoadTrial() != null) return;

		var version = "9.0.0".Substring(0, "9.0.0".LastIndexOf('.'));
		var key = $"usx_uSyncComplete_{version}".ToLower();

		// A stored value that failed to load, for example because its hash did not match, still
		// blocks creating a new trial.
		if (_keyValueService.GetValue(key) != null) return;

		var license = new SyncLicence()
		{
			expires = DateTime.Now.AddDays(uSyncExpansionApp.defaultTrialPeriod),
			Key = "",
			type = LicenceType.Trial,
		};

		// The hash is computed while Key is empty, whereas the load check recomputes it with Key
		// holding that hash.
		license.Key = "uSyncComplete".HashTrialInfo("9.0.0", license);

		_keyValueService.SetValue(key, JsonConvert.SerializeObject(license));
	}

	public async Task<LicenceData?> Load() => LoadTrial();

	public async Task Save(Licence licence) => SaveTrial();

	// nothing to validate - the license is valid because we successfully checked it exists.
	public async Task<Licence> Validate(Licence licence) => licence;

	// nothing to check serverside - since it is a local license.
	public async Task<Licence> RemoteCheck(Licence licence) => licence;
}
