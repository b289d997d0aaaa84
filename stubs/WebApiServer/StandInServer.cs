// Stand-in for the BradaRio web API server: the routes the shared API clients call, with JSON
// written and read by Newtonsoft.Json as the clients do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using BradaRio.Shared.Api.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NuGet.Versioning;

namespace WebApiServer;

public static class StandInServer
{
    /// <summary>
    /// Builds the app; "--urls http://127.0.0.1:0" picks a free port, which app.Urls holds after
    /// StartAsync. The state is the StandInState singleton.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // No appsettings files: in a test's output folder they would belong to another program.
        foreach (var source in builder.Configuration.Sources.OfType<JsonConfigurationSource>().ToList())
        {
            builder.Configuration.Sources.Remove(source);
        }
        builder.Services.AddSingleton(_ => StandInState.Load());
        builder.Services.AddRequestDecompression();

        var app = builder.Build();
        app.UseRequestDecompression();

        app.MapPost("/auth/token", async (HttpRequest request, StandInState state) =>
        {
            if (!request.HasFormContentType)
            {
                return Results.BadRequest();
            }
            var form = await request.ReadFormAsync();
            string userName = form["username"], password = form["password"], company = form["company_identifier"];
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password)
                || !state.Accounts.TryGetValue(userName, out var account)
                || account.Password != password
                || account.AccountNumber != company)
            {
                return Results.BadRequest();
            }
            var token = NewSecret(32);
            state.Tokens[token] = account.AccountNumber;
            return Json(new TokenResponseDto { AccessToken = token, ExpiresIn = 3600 });
        });

        app.MapPut("/auth/pcappaccount", async (HttpRequest request, StandInState state) =>
        {
            var dto = await ReadJson<PcApplicationAccountDto>(request);
            bool known;
            lock (state.Sync)
            {
                known = dto != null && state.Companies.Any(c => c.AccountNumber == dto.AccountNumber
                    && string.Equals(c.MasterUser, dto.MasterUser, StringComparison.OrdinalIgnoreCase));
            }
            if (!known || string.IsNullOrEmpty(dto.UserName))
            {
                return Results.Unauthorized();
            }
            var account = new PcApplicationAccountDto
            {
                MasterUser = dto.MasterUser,
                AccountNumber = dto.AccountNumber,
                UserName = dto.UserName,
                Password = NewSecret(12),
            };
            state.Accounts[account.UserName] = account;
            return Json(account);
        });

        app.MapGet("/bradario/private/companyinfo", (HttpRequest request, StandInState state) =>
        {
            var company = CompanyOf(request, state);
            if (company == null)
            {
                return Results.Unauthorized();
            }
            return Json(new CompanyInfoDto { AccountNumber = company.AccountNumber, Name = company.Name, PanId = company.PanId });
        });

        app.MapPut("/device/devices/list", async (HttpRequest request, StandInState state) =>
        {
            if (CompanyOf(request, state) == null)
            {
                return Results.Unauthorized();
            }
            string panId = request.Query["panid"];
            var dto = await ReadJson<DeviceInfoV2RequestDto>(request);
            if (string.IsNullOrEmpty(panId) || dto == null)
            {
                return Results.BadRequest();
            }
            var result = new UpdateDevicesV2CommandResult { Started = DateTime.UtcNow };
            lock (state.Sync)
            {
                result.Revision = state.NextDeviceRevision();
                var devices = state.Devices.GetOrAdd(panId, _ => new());
                foreach (var device in dto.Devices ?? new List<DeviceInfoV2Dto>())
                {
                    if (device?.MacAddress == null)
                    {
                        continue;
                    }
                    if (devices.ContainsKey(device.MacAddress))
                    {
                        result.Updated++;
                    }
                    else
                    {
                        result.Created++;
                    }
                    device.Revision = result.Revision;
                    devices[device.MacAddress] = device;
                }
            }
            result.Finished = DateTime.UtcNow;
            return Json(result);
        });

        app.MapGet("/bradario/private/farmnetwork/modules", (HttpRequest request, StandInState state) =>
        {
            if (CompanyOf(request, state) == null)
            {
                return Results.Unauthorized();
            }
            lock (state.Sync)
            {
                return Json(state.Modules.ToList());
            }
        });

        app.MapGet("/bradario/private/farmnetwork/moduleversions", (HttpRequest request, StandInState state) =>
        {
            if (CompanyOf(request, state) == null)
            {
                return Results.Unauthorized();
            }
            var baseUrl = $"{request.Scheme}://{request.Host}{request.PathBase}";
            lock (state.Sync)
            {
                return Json(state.ModuleVersions.Select(v => new FarmNetworkModuleVersionDto
                {
                    Id = v.Id,
                    ModuleId = v.ModuleId,
                    Version = v.Version,
                    DownloadUrl = baseUrl + v.DownloadUrl,
                    Md5Checksum = v.Md5Checksum,
                    NeedsAuthentication = v.NeedsAuthentication,
                    Dependencies = v.Dependencies,
                }).ToList());
            }
        });

        app.MapGet("/bradario/private/farmnetwork/installedmodules", (HttpRequest request, StandInState state) =>
        {
            var company = CompanyOf(request, state);
            if (company == null)
            {
                return Results.Unauthorized();
            }
            lock (state.Sync)
            {
                return Json(state.InstalledModules.Where(m => m.CompanyId == company.Id).ToList());
            }
        });

        app.MapPost("/bradario/private/farmnetwork/installedmodules/batchupdate", async (HttpRequest request, StandInState state) =>
        {
            var company = CompanyOf(request, state);
            if (company == null)
            {
                return Results.Unauthorized();
            }
            var entries = await ReadJson<JArray>(request);
            if (entries == null)
            {
                return Results.BadRequest();
            }
            var updated = new List<FarmNetworkInstalledModuleDto>();
            lock (state.Sync)
            {
                foreach (var entry in entries.OfType<JObject>())
                {
                    var moduleName = (string)entry.GetValue("moduleName", StringComparison.OrdinalIgnoreCase);
                    var data = entry.GetValue("data", StringComparison.OrdinalIgnoreCase) as JObject;
                    var module = state.Modules.FirstOrDefault(m => m.Name == moduleName);
                    if (module == null || data == null)
                    {
                        continue;
                    }
                    var text = (string)data.GetValue("currentVersion", StringComparison.OrdinalIgnoreCase);
                    NuGetVersion version = null;
                    if (text != null && !NuGetVersion.TryParse(text, out version))
                    {
                        continue;
                    }
                    foreach (var record in state.InstalledModules.Where(m => m.CompanyId == company.Id && m.ModuleId == module.Id))
                    {
                        record.CurrentVersion = version;
                        updated.Add(record);
                    }
                }
                return Json(updated);
            }
        });

        app.MapGet("/downloads/{fileName}", (string fileName, HttpRequest request, StandInState state) =>
        {
            if (!state.Installers.TryGetValue(fileName, out var bytes))
            {
                return Results.NotFound();
            }
            bool needsAuthentication;
            lock (state.Sync)
            {
                needsAuthentication = state.ModuleVersions.Any(v => v.DownloadUrl == "/downloads/" + fileName && v.NeedsAuthentication);
            }
            if (needsAuthentication && CompanyOf(request, state) == null)
            {
                return Results.Unauthorized();
            }
            state.Downloads.Enqueue(fileName);
            return Results.Bytes(bytes, "application/octet-stream", fileName);
        });

        return app;
    }

    /// <summary>
    /// The company of the request's "Authorization: Bearer" token, or null.
    /// </summary>
    private static StandInCompany CompanyOf(HttpRequest request, StandInState state)
    {
        var header = request.Headers.Authorization.ToString();
        const string prefix = "Bearer ";
        if (!header.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        return state.CompanyOfToken(header.Substring(prefix.Length).Trim());
    }

    private static string NewSecret(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

    private static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");

    private static async Task<T> ReadJson<T>(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
    }
}
