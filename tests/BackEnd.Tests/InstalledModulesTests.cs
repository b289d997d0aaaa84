/*
 * Tests for IInstalledModulesProvider, using a directory tree named by REGISTRY_ROOT where each
 * module's version is the text of a file under the Modules key path. Each test instance creates
 * its own temporary root in the constructor and points the variable at it. Dispose restores the
 * variable and deletes the tree. Every test builds a new provider from AddBradaRioSharedModules,
 * so nothing is kept between tests.
 */
using BradaRio.Shared.Modules;
using BradaRio.Shared.Modules.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BackEnd.Tests;

// REGISTRY_ROOT is process-wide: every test that sets it joins this collection.
[Collection("Registry")]
public sealed class InstalledModulesTests : IDisposable
{
    /// <summary>
    /// The old value is saved so Dispose can put it back; if it was null, setting null removes the
    /// variable again.
    /// </summary>
    private readonly string _previousRoot = Environment.GetEnvironmentVariable("REGISTRY_ROOT");
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own empty temporary
    /// directory.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("backend-registry-").FullName;
    private readonly string _modules;

    public InstalledModulesTests()
    {
        // The folders follow the registry key path but are created only by Install, so a test that
        // installs nothing has no Modules key at all.
        _modules = Path.Combine(_root, "HKEY_LOCAL_MACHINE", "SOFTWARE", "BradaRio", "FarmNetwork", "Modules");
        Environment.SetEnvironmentVariable("REGISTRY_ROOT", _root);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("REGISTRY_ROOT", _previousRoot);
        Directory.Delete(_root, recursive: true);
    }

    private void Install(string module, string value)
    {
        Directory.CreateDirectory(_modules);
        // The file text is the registry value, written exactly as given, including any line break
        // at the end.
        File.WriteAllText(Path.Combine(_modules, module), value);
    }

    private static IInstalledModulesProvider Provider()
    {
        var services = new ServiceCollection();
        services.AddBradaRioSharedModules();
        return services.BuildServiceProvider().GetRequiredService<IInstalledModulesProvider>();
    }

    /// <summary>
    /// Turning each pair into "name=version" lets one array comparison check both the order and the
    /// versions.
    /// </summary>
    private static string[] Listed(IEnumerable<(string module, NuGet.Versioning.NuGetVersion version)> modules) =>
        modules.Select(m => $"{m.module}={m.version}").ToArray();

    [Fact]
    public void Installed_versions_are_read_and_missing_or_unparsable_values_are_left_out()
    {
        // The trailing CRLF must be tolerated, because the expected result lists 1.2.3.
        Install("CoreService", "1.2.3\r\n");
        Install("DraftingService", "2.0.0-beta.1");
        // An unparsable value is left out, and the expected list puts DraftingService before
        // CoreService, so the result follows the provider's order, not the order of installation.
        Install("CowDataService", "not a version");
        // ManagementInterface, AlertExportService and CoordinatorService have no value.

        Assert.Equal(new[] { "DraftingService=2.0.0-beta.1", "CoreService=1.2.3" }, Listed(Provider().GetInstalledModules()));
    }

    [Fact]
    public void Caller_modules_come_first_and_repeats_are_dropped()
    {
        Install("CoreService", "1.0.0");
        Install("Extra", "3.1.0");
        Install("DraftingService", "2.0.0");

        // Caller names come first in the order given; the second "Extra" and "NotInstalled", which
        // has no value, are dropped, and the other installed modules follow.
        var modules = Provider().GetInstalledModules(new[] { "Extra", "CoreService", "Extra", "NotInstalled" });

        Assert.Equal(new[] { "Extra=3.1.0", "CoreService=1.0.0", "DraftingService=2.0.0" }, Listed(modules));
    }

    [Fact]
    public void Without_the_modules_key_nothing_is_installed()
    {
        // Nothing was installed, so even a requested name gives an empty result.
        Assert.Empty(Provider().GetInstalledModules(new[] { "Extra" }));
    }
}
