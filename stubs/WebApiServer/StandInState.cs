// Stand-in for the BradaRio web API server: the data it starts from (data.json) and what it
// learns while running, kept in memory only.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BradaRio.Shared.Api.Models;
using Newtonsoft.Json;

namespace WebApiServer;

/// <summary>
/// A company of the data file.
/// </summary>
public class StandInCompany
{
    /// <summary>
    /// What installed-module records point to in CompanyId.
    /// </summary>
    public long Id { get; set; }
    public string AccountNumber { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Four upper-case hex digits, e.g. "1A2B".
    /// </summary>
    public string PanId { get; set; }
    public string MasterUser { get; set; }
}

/// <summary>
/// The shape of data.json.
/// </summary>
public class StandInData
{
    public List<StandInCompany> Companies { get; set; } = new();
    public List<FarmNetworkModuleDto> Modules { get; set; } = new();
    /// <summary>
    /// DownloadUrl and Md5Checksum are filled in on load.
    /// </summary>
    public List<FarmNetworkModuleVersionDto> ModuleVersions { get; set; } = new();
    public List<FarmNetworkInstalledModuleDto> InstalledModules { get; set; } = new();
}

/// <summary>
/// Singleton state of the stand-in; all public so tests can read and change it. Lock Sync while
/// changing the lists or the objects in them.
/// </summary>
public class StandInState
{
    private long _deviceRevision;

    public object Sync { get; } = new();

    public List<StandInCompany> Companies { get; } = new();
    public List<FarmNetworkModuleDto> Modules { get; } = new();
    /// <summary>
    /// DownloadUrl holds the path on this server, e.g. "/downloads/CoreService-1.1.0.sh"; the
    /// moduleversions route prefixes it with the request's scheme and host. A test may overwrite
    /// Md5Checksum.
    /// </summary>
    public List<FarmNetworkModuleVersionDto> ModuleVersions { get; } = new();
    /// <summary>
    /// Installed-module records of all companies (see CompanyId); CurrentVersion is the one last
    /// reported through batchupdate, null before.
    /// </summary>
    public List<FarmNetworkInstalledModuleDto> InstalledModules { get; } = new();
    /// <summary>
    /// The bytes served under /downloads/{file name}, keyed by file name.
    /// </summary>
    public ConcurrentDictionary<string, byte[]> Installers { get; } = new();

    /// <summary>
    /// Accounts registered through /auth/pcappaccount, keyed by UserName.
    /// </summary>
    public ConcurrentDictionary<string, PcApplicationAccountDto> Accounts { get; } = new();
    /// <summary>
    /// Issued access tokens, each mapped to the AccountNumber of its company.
    /// </summary>
    public ConcurrentDictionary<string, string> Tokens { get; } = new();
    /// <summary>
    /// Devices received, by pan id as sent in the query, then by MacAddress.
    /// </summary>
    public ConcurrentDictionary<string, ConcurrentDictionary<string, DeviceInfoV2Dto>> Devices { get; } = new();
    /// <summary>
    /// File names of the installers served, in order.
    /// </summary>
    public ConcurrentQueue<string> Downloads { get; } = new();

    /// <summary>
    /// A new revision for a device list update, counting from 1.
    /// </summary>
    public long NextDeviceRevision() => Interlocked.Increment(ref _deviceRevision);

    /// <summary>
    /// Reads data.json from the output folder.
    /// </summary>
    public static StandInState Load() => Load(Path.Combine(AppContext.BaseDirectory, "data.json"));

    public static StandInState Load(string path)
    {
        var data = JsonConvert.DeserializeObject<StandInData>(File.ReadAllText(path));
        var state = new StandInState();
        state.Companies.AddRange(data.Companies);
        state.Modules.AddRange(data.Modules);
        state.InstalledModules.AddRange(data.InstalledModules);
        foreach (var version in data.ModuleVersions)
        {
            var moduleName = data.Modules.First(m => m.Id == version.ModuleId).Name;
            var fileName = $"{moduleName}-{version.Version.ToNormalizedString()}.sh";
            var bytes = Encoding.UTF8.GetBytes(InstallerScript(moduleName, version.Version.ToNormalizedString()));
            state.Installers[fileName] = bytes;
            version.DownloadUrl = "/downloads/" + fileName;
            version.Md5Checksum = Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant();
            version.Dependencies ??= new List<FarmNetworkModuleVersionDependencyDto>();
            state.ModuleVersions.Add(version);
        }
        return state;
    }

    /// <summary>
    /// The company the bearer token was issued for, or null.
    /// </summary>
    public StandInCompany CompanyOfToken(string token)
    {
        if (token == null || !Tokens.TryGetValue(token, out var accountNumber))
        {
            return null;
        }
        lock (Sync)
        {
            return Companies.FirstOrDefault(c => c.AccountNumber == accountNumber);
        }
    }

    /// <summary>
    /// A sh script that writes the version into the module's registry value under
    /// $REGISTRY_ROOT, read when the script runs.
    /// </summary>
    private static string InstallerScript(string moduleName, string version) =>
        "#!/bin/sh\n" +
        $"# Installer of {moduleName} {version}, from the stand-in for the BradaRio web API server.\n" +
        "set -e\n" +
        "key=\"$REGISTRY_ROOT/HKEY_LOCAL_MACHINE/SOFTWARE/BradaRio/FarmNetwork/Modules\"\n" +
        "mkdir -p \"$key\"\n" +
        $"printf '%s' '{version}' > \"$key/{moduleName}\"\n";
}
