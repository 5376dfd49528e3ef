using StandInServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ServerCheckTests
{
    [Fact]
    public void StartupCheckRunsThroughServicesQueue()
    {
        GameServer server = new GameServer(new GameServerSettings());
        server.Start();
        try
        {
            EngineLoop.Reset(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid()));
            GLOBAL.SERVER_CHECK = server.CheckUrl;
            GameObject core = new GameObject("Core");
            core.AddComponent<JobManager>();
            Services services = core.AddComponent<Services>();
            Models.ServerCheck check = null;
            services.StartupCheck(p_handle => check = (Models.ServerCheck)p_handle.returnValue, (p_handle, p_error) => { });

            Assert.True(EngineLoop.RunUntil(() => check != null, 100));
            Assert.False(check.maintenance);
            Assert.Equal("1.0.0", check.minimum_version);
        }
        finally
        {
            server.Stop();
        }
    }
}
