/*
 * Loads, saves, validates and remotely checks licences, all asynchronously.
 */
namespace uSync.Expansions.Core.Licencing;

public interface ILicenceChecker
{
    Task<LicenceData> Load();
    Task Save(Licence licence);
    Task<Licence> Validate(Licence licence);
    Task<Licence> RemoteCheck(Licence licence);
}
