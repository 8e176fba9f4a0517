/*
 * Sets up the shared start-up steps that concrete scenarios run: exception handling, logging,
 * settings loading and machine registration. ScenarioBase keeps the environment service and the
 * two clients, and a derived scenario can copy them from an earlier scenario through the copy
 * constructor. AutoRegistration reads ClientSettings.Default.MasterMode to choose its path. In
 * client-server mode it registers this machine with the server at the configured base URL. In
 * master mode it only reads the local MAC and IP addresses. Initialize loads ClientSettings, so it
 * has to run before any registration method that reads them.
 */
using System;
using System.Threading.Tasks;
using DalnoDex.Core.Clients;
using DalnoDex.Core.Domains.Checkers;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models;
using DalnoDex.Core.Services.Administration;
using DalnoDex.Core.Utils;
using DalnoDex.Common.Utils;

namespace DalnoDex.Common.Scenarios;
using Core.Services.Application;
using Core.Services.Environment;

public interface IScenario
{
    void Run();
}

public class ScenarioBase : IScenario
{
    /// <summary>
    /// Copy constructor that hands the clients and environment service of an earlier scenario to
    /// the next one, so later scenarios reuse the same connections.
    /// </summary>
    public ScenarioBase(ScenarioBase scenarioBase)
    {
        RemoteClient = scenarioBase.RemoteClient;
        LocalClient = scenarioBase.LocalClient;
        EnvironmentService = scenarioBase.EnvironmentService;
    }

    public ScenarioBase(IEnvironmentService environmentService)
    {
        EnvironmentService = environmentService;
    }

    public IEnvironmentService EnvironmentService { get; }

    public RemoteCbtClient RemoteClient { get; set; }

    public LocalCbtClient LocalClient { get; set; }

    protected dynamic Resources => ResourceService.Current.Resources;

    /// <summary>
    /// Run has to be overridden, because the base implementation always throws.
    /// </summary>
    public virtual void Run()
    {
        throw new InvalidOperationException("Do not call the ScenarioBase.Run method");
    }
    
    /// <summary>
    /// Each call adds another handler to the AppDomain, so calling this twice makes every unhandled
    /// exception reach two handlers.
    /// </summary>
    protected void SetupUnhandledExceptionHandler()
    {
        var errorLogFormat = ResourceService.Current.GetString("App_UnhandledExceptionMessage");
        var errorCaption = ResourceService.Current.GetString("Common_Error");
        var h = new CbtUnhandledExceptionHandler(EnvironmentService.ProductName, errorLogFormat, errorCaption);
        AppDomain.CurrentDomain.UnhandledException += h.UnhandledException;
    }
    protected void SetupLogger()
    {    
        // The path is built from the product name and DateTime.Now, so each start gets its own
        // time-stamped log path.
        Logger.LogPath = EnvironmentService.GetLogPath(EnvironmentService.ProductName, DateTime.Now);
    }

    protected void Diagnose()
    {
        Logger.Info("CompanyName=" + EnvironmentService.CompanyName);
        Logger.Info("ProductName=" + EnvironmentService.ProductName);
        DiagnosticUtil.Print();
    }

    protected void Initialize()
    {
        ClientSettings.FilePath = EnvironmentService.GetClientSettingPath();
        ClientSettings.Load();
        // Loads server settings from their path with 8080 as the second argument, then saves them
        // back to disk right away.
        ServerSettings.Load(EnvironmentService.GetServerSettingPath(), 8080);
        ServerSettings.Default.Save();
    }

    protected virtual async Task<Tuple<string, string>> DiscoverMacAddressAndIpAddressAsync()
    {
        var setupService = new SetupService(ClientSettings.Default.BaseUrl());
        return await setupService.DiscoverMacAddressAndIpAddressAsync();
    }

    /// <summary>
    /// Asks the server at the configured base URL for this machine's MAC and IP, then registers
    /// them. It throws CbtException when registration reports failure.
    /// </summary>
    protected virtual async Task<Tuple<string, string>> AutoServerClientRegistration()
    {
        var response = await new SetupService(ClientSettings.Default.BaseUrl()).DiscoverMacAddressAndIpAddressAsync();
        var macAddress = response.Item1;
        var ipAddress = response.Item2;

        // If the server reports the same IP that is configured as the server's own, the MAC sent
        // for registration becomes FFFFFFFFFFFF. The returned tuple still holds the discovered
        // MAC.
        if (ipAddress == ClientSettings.Default.Ip)
        {
            macAddress = "FFFFFFFFFFFF";
        }

        var r = new RegistrationService(ClientSettings.Default.BaseUrl(), macAddress, ipAddress);
        var isSuccess = await r.RegistrationAsync();
        if(!isSuccess)
        {
            throw new CbtException(CbtExceptionType.InvalidStatusInRegistration);
        }
        Logger.Info("AutoRegistration=Success");
        return response;
    }

    protected virtual async Task<Tuple<string, string>> AutoMasterRegistration()
    {
        var c = new MacAddressChecker();
        c.Check();
        var macAddress = c.MacAddress?? "FFFFFFFFFFFF";
        if(string.IsNullOrWhiteSpace(macAddress)) macAddress = "FFFFFFFFFFFF";
        var c2 = new IpAddressChecker();
        c2.Check();
        var ipAddress = c2.IpAddress?? "0.0.0.0";

        return new Tuple<string, string>(macAddress, ipAddress);
    }

    /// <summary>
    /// Chooses the registration path from MasterMode and returns the (MAC, IP) pair that path
    /// produced.
    /// </summary>
    protected async Task<Tuple<string, string>> AutoRegistration()
    {
        string macAddress;
        string ipAddress;
        if (!ClientSettings.Default.MasterMode)
        {
            var response = await AutoServerClientRegistration();
            macAddress = response.Item1;
            ipAddress = response.Item2;
        }
        else
        {
            var response = await AutoMasterRegistration();
            macAddress = response.Item1;
            ipAddress = response.Item2;
        }
        return new Tuple<string, string>(macAddress, ipAddress);
    }

    protected string T(string key)
    {
        return ResourceService.Current.GetString(key);
    }
}
