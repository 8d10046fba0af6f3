namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.WorkerCache;

using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.DataModels;

/// <summary>
/// Service that caches and resolves asset data for tunnels and traffic units.
/// </summary>
public interface IDetectorsCache {
    
    /// <summary>
    /// Returns null when no unit is cached for the address.
    /// </summary>
    Asset? GetDetectorUnit(string ipAddress);
    List<Asset> GetAllAssets();
    
    /// <summary>
    /// Returns null when no detection unit has this external id, and callers skip the record.
    /// </summary>
    Asset? GetDetectionUnitByExternalId(string externalId);
    
    Dictionary<string, Asset[]> GetFluxDetectors();

    /// <summary>
    /// Returns null when no detector matches.
    /// </summary>
    Asset? GetDetectorByExternalId(string externalId);
    
    Asset? GetVideoBasedIncidentDetectorByExternalId(string externalId);
    
    Asset? GetCameraByExternalId(string externalId);

    /// <summary>
    /// Gets the cached detection units with their corresponding IPs..
    /// </summary>
    /// <returns>All cached items as tuples.</returns>
    (string, Asset)[] GetDetectorUnits();

    /// <summary>
    /// Gets the cached detection units with their corresponding IPs..
    /// </summary>
    /// <returns>All cached items as tuples.</returns>
    (string, Asset)[] GetDetectionUnits();

    /// <summary>
    /// Returns null when no unit has the id.
    /// </summary>
    Asset? GetDetectorUnitById(int Id);

    /// <summary>
    /// Load IPs and detection units from the persistence if cache is enabled.
    /// </summary>
    /// <returns>Detection units loaded from the persistence.</returns>
    Dictionary<string, Asset> LoadDetectionUnits();
    
    /// <summary>
    /// Loads the traffic detectors associated with the detection units.
    /// </summary>
    /// <returns>A dictionary where the key is the unit ID and the value is an array of associated detectors.</returns>
    Dictionary<int, Asset[]> LoadTrafficDetectors();
    /// <summary>
    /// Loads the video based incident detectors associated with the detection units.
    /// </summary>
    /// <returns>A dictionary where the key is the unit ID and the value is an array of associated detectors.</returns>
    Dictionary<string, Asset> LoadVideoBasedIncidentDetectors();

    /// <summary>
    /// Loads the cameras.
    /// </summary>
    Dictionary<string, Asset> LoadCameras();

    /// <summary>
    /// Detectors linked to the given detection unit id.
    /// </summary>
    List<Asset> GetDetectionUnitDetectors(int detectionUnitId);
    /// <summary>
    /// Returns null when the unit has no detector with the given code.
    /// </summary>
    Asset? GetAssociatedDetector(int id, string code);
    bool HasDetectorsAssociated(int id);
    Asset[] GetAssociatedDetectors(int id);

    /// <summary>
    /// The return type is not nullable, and callers use the result directly without checking.
    /// </summary>
    Asset GetDeviceByUID(string UID);
}
