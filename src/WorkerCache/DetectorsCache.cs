/*
 * Reads a JSON list of assets from assets.json in the program's folder once, in the constructor,
 * and indexes it for lookups. Detection units, which are assets whose Type equals the configured
 * DeviceType, are indexed by IP address. Each unit's child assets are indexed by the unit's Id,
 * and video-based incident detectors and cameras by external id. The child index is built from the
 * unit index, so the Load calls must keep the constructor's order. With EnableAdapterCache off
 * nothing is read, every index stays empty, and lookups give null or empty results.
 */
namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.WorkerCache;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Config;

/// <summary>
/// Detection units and their detectors, loaded once from the persistence: the assets.json file
/// beside the program.
/// </summary>
public class DetectorsCache : IDetectorsCache {
    private const string VideoBasedIncidentDetectorType = "VideoBasedIncidentDetector";
    private const string CameraType = "Camera";

    private readonly IDetectorsCacheConfig config;
    /// <summary>
    /// These empty initial values are what a disabled cache keeps, since the constructor returns
    /// before replacing them.
    /// </summary>
    private readonly List<Asset> assets = new List<Asset>();
    /// <summary>
    /// Keyed by IpAddress; only the constructor assigns it.
    /// </summary>
    private readonly Dictionary<string, Asset> detectionUnits = new Dictionary<string, Asset>();
    /// <summary>
    /// Keyed by detection unit Id. Each value holds every asset whose ParentId is that Id, whatever
    /// its Type; for a unit without children it is an empty array.
    /// </summary>
    private readonly Dictionary<int, Asset[]> trafficDetectors = new Dictionary<int, Asset[]>();
    private readonly Dictionary<string, Asset> videoBasedIncidentDetectors = new Dictionary<string, Asset>();
    private readonly Dictionary<string, Asset> cameras = new Dictionary<string, Asset>();

    public DetectorsCache(IDetectorsCacheConfig config) {
        this.config = config ?? throw new ArgumentNullException(nameof(config));
        // When the cache is disabled, assets.json is never opened, so a missing file is no error.
        if (!config.EnableAdapterCache) {
            return;
        }

        // A missing or unreadable assets.json throws here, so the cache cannot be constructed.
        var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "assets.json"));
        // A file holding just the JSON null deserializes to null and becomes an empty list.
        this.assets = JsonSerializer.Deserialize<List<Asset>>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new List<Asset>();
        // LoadTrafficDetectors reads detectionUnits, so this assignment must come first.
        this.detectionUnits = LoadDetectionUnits();
        this.trafficDetectors = LoadTrafficDetectors();
        this.videoBasedIncidentDetectors = LoadVideoBasedIncidentDetectors();
        this.cameras = LoadCameras();
    }

    public Asset? GetDetectorUnit(string ipAddress) => this.detectionUnits.GetValueOrDefault(ipAddress);

    public List<Asset> GetAllAssets() => this.assets.ToList();

    /// <summary>
    /// Searches detection units only, not their detectors. In the shipped data external id 7
    /// belongs to both DU-0007 and TD-0007-1, and this returns DU-0007.
    /// </summary>
    public Asset? GetDetectionUnitByExternalId(string externalId) =>
        this.detectionUnits.Values.FirstOrDefault(unit => unit.ExternalId == externalId);

    /// <summary>
    /// Keys are unit Uids, and a unit without children maps to an empty array. Two units with the
    /// same Uid make each call throw.
    /// </summary>
    public Dictionary<string, Asset[]> GetFluxDetectors() =>
        this.detectionUnits.Values.ToDictionary(unit => unit.Uid, unit => GetAssociatedDetectors(unit.Id));

    /// <summary>
    /// Only assets under a detection unit are searched, so an asset without such a parent is not
    /// found.
    /// </summary>
    public Asset? GetDetectorByExternalId(string externalId) =>
        this.trafficDetectors.Values.SelectMany(detectors => detectors).FirstOrDefault(detector => detector.ExternalId == externalId);

    public Asset? GetVideoBasedIncidentDetectorByExternalId(string externalId) =>
        this.videoBasedIncidentDetectors.GetValueOrDefault(externalId);

    public Asset? GetCameraByExternalId(string externalId) => this.cameras.GetValueOrDefault(externalId);

    public (string, Asset)[] GetDetectorUnits() => GetDetectionUnits();

    public (string, Asset)[] GetDetectionUnits() =>
        this.detectionUnits.Select(unit => (unit.Key, unit.Value)).ToArray();

    public Asset? GetDetectorUnitById(int Id) => this.detectionUnits.Values.FirstOrDefault(unit => unit.Id == Id);

    /// <summary>
    /// ToDictionary throws on a repeated or null IpAddress, so such units make construction fail.
    /// The same holds for ExternalId in the two Load methods below.
    /// </summary>
    public Dictionary<string, Asset> LoadDetectionUnits() =>
        this.assets.Where(asset => asset.Type == this.config.DeviceType).ToDictionary(unit => unit.IpAddress);

    public Dictionary<int, Asset[]> LoadTrafficDetectors() =>
        this.detectionUnits.Values.ToDictionary(
            unit => unit.Id,
            unit => this.assets.Where(asset => asset.ParentId == unit.Id).ToArray());

    public Dictionary<string, Asset> LoadVideoBasedIncidentDetectors() =>
        this.assets.Where(asset => asset.Type == VideoBasedIncidentDetectorType).ToDictionary(detector => detector.ExternalId);

    public Dictionary<string, Asset> LoadCameras() =>
        this.assets.Where(asset => asset.Type == CameraType).ToDictionary(camera => camera.ExternalId);

    public List<Asset> GetDetectionUnitDetectors(int detectionUnitId) => GetAssociatedDetectors(detectionUnitId).ToList();

    public Asset? GetAssociatedDetector(int id, string code) =>
        GetAssociatedDetectors(id).FirstOrDefault(detector => detector.Code == code);

    public bool HasDetectorsAssociated(int id) => GetAssociatedDetectors(id).Length > 0;

    /// <summary>
    /// An Id that has no entry, such as a detector's own Id, gives an empty array instead of null.
    /// </summary>
    public Asset[] GetAssociatedDetectors(int id) => this.trafficDetectors.GetValueOrDefault(id) ?? Array.Empty<Asset>();

    /// <summary>
    /// Copies the asset list and then scans it; gives null when no asset has that Uid.
    /// </summary>
    public Asset GetDeviceByUID(string UID) => GetAllAssets().FirstOrDefault(asset => asset.Uid == UID);
}
