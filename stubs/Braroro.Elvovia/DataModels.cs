// Stand-ins for the maker's data models: plain classes with the members the service uses.
namespace Braroro.Elvovia.TC.Libs.DataModels;

public class Asset
{
    public int Id { get; set; }
    public string Uid { get; set; }
    public string ExternalId { get; set; }
    public string Description { get; set; }
    public string Type { get; set; }
    public string IpAddress { get; set; }
    public int? ParentId { get; set; }
    public string Code { get; set; }
    public List<string> MeasurementClassifications { get; set; } = new();
}

public enum MeasurementType
{
    Normal
}

public class Measurement
{
    public string AssociatedAsset { get; set; }
    public MeasurementType Type { get; set; }
    public DateTime MeasurementTime { get; set; }
    public List<Sample> Samples { get; set; } = new();
    public List<MeasurementClassificationData> Classifications { get; set; } = new();
}

public class MeasurementCollection
{
    public MeasurementCollection(Measurement measurement) : this(new List<Measurement> { measurement }) { }

    public MeasurementCollection(List<Measurement> measurements) => Measurements = measurements;

    public List<Measurement> Measurements { get; set; }
}

public class MeasurementClassificationData
{
    public string UId { get; set; }
    public List<Sample> Samples { get; set; } = new();
}

public class Sample
{
    public DateTime SampleTime { get; set; }
    public int Period { get; set; }
    public int Accuracy { get; set; }
    public SampleTypeInfo Type { get; set; }
    public object Value { get; set; }
}

public class SampleTypeInfo
{
    public SampleTypeInfo() { }

    public SampleTypeInfo(SampleType type, SampleUnitType unit)
    {
        Type = type;
        Unit = unit;
    }

    public SampleType Type { get; set; }
    public SampleUnitType Unit { get; set; }
}

public enum SampleType
{
    Volume,
    Speed,
    Concentration
}

public enum SampleUnitType
{
    Number,
    MetersPerSecond,
    Percent
}

public class DiagnosticStatus
{
    public string AssociatedAsset { get; set; }
    public int Status { get; set; }
    public DateTime LastUpdateTime { get; set; }
    public DateTime StatusTime { get; set; }
    public List<Parameter> Parameters { get; set; } = new();
}

public class DiagnosticStatusCollection
{
    public DiagnosticStatusCollection(List<DiagnosticStatus> statuses) => Statuses = statuses;

    public List<DiagnosticStatus> Statuses { get; set; }
}

public class Parameter
{
    public Parameter(string key, string value)
    {
        Key = key;
        Value = value;
    }

    public string Key { get; set; }
    public string Value { get; set; }
}

public class Alarm
{
    public string AssociatedAsset { get; set; }
    public string Code { get; set; }
    public DateTime StartTime { get; set; }
    public List<Parameter> Parameters { get; set; } = new();
}

public class AssetAlarms
{
    public string AssetUid { get; set; }
    public List<Alarm> Alarms { get; set; } = new();
}

public enum AssetStatus
{
    STATUS_ERROR = 2
}
