/*
 * Builds DetectorsCache over the assets.json shipped beside the test program, with DeviceType
 * "DetectionUnit". Checks lookups by external id, uid, IP address, unit id and detector code, and
 * that a disabled cache finds nothing.
 */
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Config;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.WorkerCache;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Tests;

/// <summary>
/// Lookups over the shipped assets.json: detection unit DU-0007 (id 1, external id 7, 127.0.0.7)
/// and its traffic detector TD-0007-1 (external id 7, code L1).
/// </summary>
public class DetectorsCacheTests
{
    /// <summary>
    /// The task tests use this helper too; an enabled cache reads assets.json again on each call.
    /// </summary>
    internal static DetectorsCache Cache(bool enabled) =>
        new DetectorsCache(new DetectorsCacheConfig { EnableAdapterCache = enabled, DeviceType = "DetectionUnit" });

    [Fact]
    public void FindsUnitsAndDetectorsByExternalIdUidAndIp()
    {
        var cache = Cache(true);

        Assert.Equal("DU-0007", cache.GetDetectionUnitByExternalId("7").Uid);
        // External id 7 is shared by the unit and its detector; each lookup finds only its own
        // kind of asset.
        Assert.Equal("TD-0007-1", cache.GetDetectorByExternalId("7").Uid);
        Assert.Null(cache.GetDetectionUnitByExternalId("42"));
        Assert.Equal("Traffic detector 7, lane 1", cache.GetDeviceByUID("TD-0007-1").Description);
        Assert.Equal("DU-0007", cache.GetDetectorUnit("127.0.0.7").Uid);
        Assert.Null(cache.GetDetectorUnit("127.0.0.8"));
    }

    [Fact]
    public void FindsDetectorsByUnitIdAndCode()
    {
        var cache = Cache(true);

        Assert.Equal("TD-0007-1", cache.GetAssociatedDetector(1, "L1").Uid);
        Assert.Null(cache.GetAssociatedDetector(1, "L2"));
        // HasDetectorsAssociated is false both for an Id that is no detection unit and for a unit
        // without children.
        Assert.False(cache.HasDetectorsAssociated(2));
        Assert.Equal("TD-0007-1", Assert.Single(cache.GetFluxDetectors()["DU-0007"]).Uid);
    }

    [Fact]
    public void DisabledCacheFindsNothing()
    {
        var cache = Cache(false);

        Assert.Null(cache.GetDetectionUnitByExternalId("7"));
        Assert.Null(cache.GetDetectorByExternalId("7"));
        // Even a uid that exists in assets.json gives null, because a disabled cache's asset list
        // stays empty.
        Assert.Null(cache.GetDeviceByUID("DU-0007"));
        Assert.Empty(cache.GetAllAssets());
    }
}
