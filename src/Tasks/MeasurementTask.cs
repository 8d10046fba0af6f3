/*
 * Polls a traffic sensor on a fixed timer and turns each returned measure set into measurements
 * sent through a message broker. Each cycle fetches data for the window since the previous cycle
 * and matches each set to an asset from the detectors cache or a fallback asset. It then builds an
 * aggregated measurement with volume, speed and occupancy samples, drops it when its sample values
 * equal the last one sent for that asset, and sends the per-class data as a separate message.
 * Cycles without data send a placeholder measurement, and after a configured number of consecutive
 * empty cycles an alarm on a separate queue. The no-data counter, the previous window end and the
 * last-sent map are instance state carried from one cycle of the loop to the next.
 */
using Microsoft.Extensions.Hosting;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Client;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Config;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Models;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.WorkerCache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Tasks
{
    public class MeasurementTask : HostedServiceBase
    {
        private readonly IJsonSerializer jsonSerializer;
        private readonly IMessageBroker messageBroker;
        private readonly IMeasurementTaskConfig config;
        private readonly ITrafficSensorClient sensorClient;
        private readonly ITrafficSensorConfig sensorConfig;
        private readonly IDetectorsCache detectorsCache;
        /// <summary>
        /// Consecutive cycles that returned no data; reset to zero by any cycle with data and after
        /// an alarm is sent successfully.
        /// </summary>
        private int noDataCycleCount;
        /// <summary>
        /// End of the last requested window; it stays default until the first cycle, which is how
        /// that cycle knows to reach back one interval instead.
        /// </summary>
        private DateTime previousWindowEnd;
        /// <summary>
        /// Last aggregated measurement successfully sent per asset Uid, used to drop repeats.
        /// Entries are only added or replaced here, so it holds one entry per Uid seen.
        /// </summary>
        private readonly Dictionary<string, Measurement> lastSentAggregatedMeasurements = new Dictionary<string, Measurement>();

        public MeasurementTask(
            IJsonSerializer jsonSerializer,
            IMessageBroker messageBroker,
            IMeasurementTaskConfig config,
            ITrafficSensorClient sensorClient,
            ITrafficSensorConfig sensorConfig,
            IDetectorsCache detectorsCache)
        {
            // Every dependency is required; a null argument fails construction at once with
            // ArgumentNullException.
            this.jsonSerializer = jsonSerializer ?? throw new ArgumentNullException(nameof(jsonSerializer));
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.sensorClient = sensorClient ?? throw new ArgumentNullException(nameof(sensorClient));
            this.sensorConfig = sensorConfig ?? throw new ArgumentNullException(nameof(sensorConfig));
            this.detectorsCache = detectorsCache ?? throw new ArgumentNullException(nameof(detectorsCache));
        }

        /// <summary>
        /// Runs one cycle per interval until cancellation; with the task disabled in config it
        /// returns at once and nothing is polled.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (!config.Enabled)
            {
                Logger.Info("Measurement task is disabled in configuration.");
                return;
            }

            Logger.Info("Measurement task started.");
            // The loop also ends when the delay at its end is cancelled: Task.Delay then throws
            // outside the try, so the stop message is logged only when this check sees the
            // request.
            while (cancellationToken.IsCancellationRequested == false)
            {
                try
                {
                    // Each cycle asks for the window that ends now and starts where the previous
                    // one ended, so no time falls between windows although cycles are spaced by the
                    // interval plus the time the cycle itself takes. The first reaches back one interval.
                    DateTime to = DateTime.UtcNow;
                    int interval = config.Timer.Interval;
                    // Example with Interval 60 and a first cycle at 10:00:00: the window is
                    // 09:59:00 to 10:00:00, and the next cycle, about 60 s plus the cycle time
                    // later, starts its window at 10:00:00.
                    DateTime from = previousWindowEnd == default ?
                        to.AddSeconds(-interval) : previousWindowEnd;
                    // Stored before the fetch, so a window whose fetch throws is not requested
                    // again; the next cycle starts from this end.
                    previousWindowEnd = to;

                    Logger.Debug($"Polling sensor data from {from} to {to}.");
                    var response = await sensorClient.GetTrafficDataAsync(from, to, cancellationToken);

                    // A null response, a null list and an empty list all count as a no-data cycle.
                    if (response?.TrafficData != null && response.TrafficData.Any())
                    {
                        noDataCycleCount = 0;
                        Logger.Info($"Received {response.TrafficData.Count} measurement set(s) from sensor.");

                        foreach (var sensorData in response.TrafficData)
                        {
                            Asset associatedAsset = GetAssetForSensor(sensorData);
                            if (associatedAsset == null)
                            {
                                Logger.Warn($"Asset not found in cache for sensor data with key {sensorData.Device}. Skipping processing.");
                                continue;
                            }

                            var aggregatedMeasure = CreateAggregatedMeasure(sensorData, associatedAsset);
                            // Null means building failed, for example when the aggregated measure
                            // is missing; the whole set is then skipped, classified data included.
                            if (aggregatedMeasure == null)
                            {
                                continue;
                            }

                            // DEDUPLICA: Controlla se l'aggregated è uguale all'ultimo inviato per questo asset
                            if (lastSentAggregatedMeasurements.TryGetValue(associatedAsset.Uid, out Measurement lastAggregated) &&
                                AreMeasurementsEqual(aggregatedMeasure, lastAggregated))
                            {
                                // A duplicate also skips the classified data of this set, since
                                // this continue comes before it.
                                Logger.Info($"Duplicate aggregated measurement detected for asset {associatedAsset.Uid}; skipping send.");
                                continue;
                            }

                            // Invia solo se non duplicato
                            if (SendAggregatedMeasure(aggregatedMeasure))
                            {
                                // Keeping a failed send out of the map means the same values are
                                // tried again in a later cycle.
                                lastSentAggregatedMeasurements[associatedAsset.Uid] = aggregatedMeasure;
                            }

                            // Gestisci classified
                            if (sensorData.ClassifiedMeasures != null && sensorData.ClassifiedMeasures.Any())
                            {
                                // Runs even when the aggregated send failed; only a failed build
                                // or a duplicate skips it.
                                SendClassifiedMeasures(aggregatedMeasure, sensorData, associatedAsset);
                            }
                        }

                        // The whole response is serialized after all sets are handled, and only
                        // when this flag is set.
                        if (config.LogTpoicSample)
                        {
                            Logger.Debug("Measurement payload: {Payload}", jsonSerializer.Serialize(response));
                        }
                    }
                    else
                    {
                        noDataCycleCount++;
                        Logger.Warn($"No traffic data received. NoDataCycleCount: {noDataCycleCount}");

                        // Example with a threshold of 3: empty cycles 1 and 2 each send the
                        // placeholder to OutcomingQueue, cycle 3 sends the alarm to
                        // AlarmsOutcomingQueue instead, and a successful alarm restarts the count
                        // so cycle 6 alarms again.
                        if (noDataCycleCount >= sensorConfig.MissingDataCyclesThreshold)
                        {
                            // The alarm carries no real asset id, only the literal "Unknown" and
                            // one zero sample with a default sample type.
                            var measurement = new Measurement
                            {
                                AssociatedAsset = "Unknown",
                                Type = MeasurementType.Normal,
                                MeasurementTime = DateTime.UtcNow,
                                Samples = new List<Sample>
                                {
                                    new Sample
                                    {
                                        Type = new SampleTypeInfo(),
                                        Value = 0
                                    }
                                }
                            };

                            if (!messageBroker.Send(config.AlarmsOutcomingQueue, new MeasurementCollection(measurement)))
                            {
                                // The counter is kept, so the next empty cycle sends the alarm again.
                                Logger.Error("Failed sending alarm measurement.");
                            }
                            else
                            {
                                Logger.Error($"Sensor is declared unavailable after {noDataCycleCount} cycles without data.");
                                noDataCycleCount = 0;
                            }
                        }
                        else
                        {
                            // Same placeholder shape as the alarm, but sent on the normal queue
                            // while the count is below the threshold.
                            var measurementOutcoming = new Measurement
                            {
                                AssociatedAsset = "Unknown",
                                Type = MeasurementType.Normal,
                                MeasurementTime = DateTime.UtcNow,
                                Samples = new List<Sample>
                                {
                                    new Sample
                                    {
                                        Type = new SampleTypeInfo(),
                                        Value = 0
                                    }
                                }
                            };

                            // A failed placeholder send changes nothing else; the counter was
                            // already raised for this cycle.
                            if (!messageBroker.Send(config.OutcomingQueue, new MeasurementCollection(measurementOutcoming)))
                            {
                                Logger.Error("Failed sending no-data measurement.");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the cycle is logged and the loop carries on after the usual
                    // delay; the counter and window end keep whatever was set before the throw.
                    Logger.Error(ex, "An error occurred during measurement cycle.");
                }

                // Interval is read in seconds both here and for the first window.
                await Task.Delay(TimeSpan.FromSeconds(config.Timer.Interval), cancellationToken);
            }
            Logger.Info("Measurement task stopped.");
        }
        /// <summary>
        /// Never returns null: an unknown device gets a fallback asset whose Uid is the device id
        /// as text and that has no classification ids, so all its classified data is skipped in
        /// SendClassifiedMeasures and its last-sent entry is keyed by that id.
        /// </summary>
        private Asset GetAssetForSensor(TrafficMeasuresSet sensorData)
        {
            string externalId = sensorData.Device.ToString();
            var associatedAsset = detectorsCache.GetDetectorByExternalId(externalId);

            if (associatedAsset == null)
            {
                Logger.Warn("Asset not found in cache for externalId {ExternalId}. Using fallback asset.", externalId);
                associatedAsset = new Asset
                {
                    Uid = externalId,
                    MeasurementClassifications = new List<string>()
                };
            }

            return associatedAsset;
        }

        /// <summary>
        /// Builds three samples in a fixed order, volume, speed, occupancy, which the duplicate
        /// check depends on because it compares samples by position. Any exception, such as a null
        /// AggregatedMeasure, is logged and turned into null.
        /// </summary>
        private Measurement CreateAggregatedMeasure(TrafficMeasuresSet sensorData, Asset associatedAsset)
        {
            try
            {
                return new Measurement
                {
                    Type = MeasurementType.Normal,
                    MeasurementTime = DateTime.UtcNow,
                    AssociatedAsset = associatedAsset.Uid,
                    Classifications = new List<MeasurementClassificationData>(),
                    Samples = new List<Sample>
                    {
                        SampleFactory(DateTime.UtcNow, 100, SampleType.Volume, SampleUnitType.Number, sensorData.AggregatedMeasure.Count),
                        SampleFactory(DateTime.UtcNow, 100, SampleType.Speed, SampleUnitType.MetersPerSecond, sensorData.AggregatedMeasure.Speed),
                        SampleFactory(DateTime.UtcNow, 100, SampleType.Concentration, SampleUnitType.Percent, sensorData.AggregatedMeasure.OccupancyRate)
                    }
                };
            }
            catch (Exception ex)
            {
                Logger.Error("Error creating aggregated measure: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// A failed send is logged and returns false, so the caller does not record the measurement
        /// as last sent for the asset.
        /// </summary>
        private bool SendAggregatedMeasure(Measurement measurement)
        {
            if (!messageBroker.Send(config.OutcomingQueue, new MeasurementCollection(measurement)))
            {
                Logger.Error("Failed sending aggregated measurement.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The n-th classified measure is paired with the n-th classification id of the asset.
        /// Example: three classified measures and two ids give two classifications on the message,
        /// and the third measure is logged and skipped.
        /// </summary>
        private void SendClassifiedMeasures(Measurement measurement, TrafficMeasuresSet sensorData, Asset associatedAsset)
        {
            // The aggregated samples were sent already, so the classifications go out on a new
            // measurement with the same head and no samples. The list always starts with it, so
            // the Any check below always passes and one message is sent per call.
            measurement = new Measurement
            {
                Type = measurement.Type,
                MeasurementTime = measurement.MeasurementTime,
                AssociatedAsset = measurement.AssociatedAsset,
                Classifications = new List<MeasurementClassificationData>(),
                Samples = new List<Sample>()
            };
            var measuresToSend = new List<Measurement> { measurement };
            int classificationCursor = 0;
            try
            {
                foreach (var classifiedMeasure in sensorData.ClassifiedMeasures)
                {
                    Logger.Debug($"Sensor {sensorData.Device} - classificationCursor: {classificationCursor} - Count: {classifiedMeasure.Count}");
                    // A skipped entry still advances the cursor, so each later measure stays
                    // paired with the id at its own position.
                    if (classificationCursor >= associatedAsset.MeasurementClassifications.Count)
                    {
                        Logger.Warn($"MeasurementClassification #{classificationCursor} not available for asset {associatedAsset.Uid}, skipping classification!");
                        classificationCursor++;
                        continue;
                    }

                    // Classification samples carry only volume and speed, not occupancy.
                    var classifiedMeasurementData = new MeasurementClassificationData
                    {
                        UId = associatedAsset.MeasurementClassifications[classificationCursor],
                        Samples = new List<Sample>
                        {
                            SampleFactory(DateTime.UtcNow, 100, SampleType.Volume, SampleUnitType.Number, classifiedMeasure.Count),
                            SampleFactory(DateTime.UtcNow, 100, SampleType.Speed, SampleUnitType.MetersPerSecond, classifiedMeasure.Speed)
                        }
                    };
                    // Adds to the fresh measurement created above, which is the single item in
                    // measuresToSend.
                    measurement.Classifications.Add(classifiedMeasurementData);
                    classificationCursor++;
                }

                if (measuresToSend.Any())
                {
                    Logger.Info($"Sending {measuresToSend.Count} classified measure(s).");
                    // A failed send is only logged; classified data has no retry and no last-sent
                    // record.
                    if (!messageBroker.Send(config.OutcomingQueue, new MeasurementCollection(measuresToSend)))
                    {
                        Logger.Error("Failure sending classified measures");
                    }
                }
            }
            catch (IndexOutOfRangeException iore)
            {
                Logger.Error($"IndexOutOfRangeException in SendClassifiedMeasures: {iore.Message}. ClassificationCursor: {classificationCursor}");
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception in SendClassifiedMeasures: " + ex.Message);
            }
        }

        /// <summary>
        /// Every sample gets its period from IntervalAggregateData. An int value such as a count of
        /// 12 becomes the double 12.0; values of other types pass through unchanged.
        /// </summary>
        private Sample SampleFactory(DateTime sampleTime, int confidence, SampleType sampleType, SampleUnitType sampleUnit,
            object value)
        {
            return new Sample
            {
                SampleTime = sampleTime,
                Period = config.IntervalAggregateData,
                Accuracy = confidence * 10, // Normalize the percentage (confidence) to a 0-1000 range
                Type = new SampleTypeInfo(sampleType, sampleUnit),
                Value = value is int ? Convert.ToDouble(value) : value
            };
        }

        // Funzione per comparare due Measurement (head + samples)
        private bool AreMeasurementsEqual(Measurement m1, Measurement m2)
        {
            // Samples are compared by position, so with the fixed order from
            // CreateAggregatedMeasure volume is matched to volume, speed to speed and occupancy to
            // occupancy.
            if (m1 == null || m2 == null) return false;
            
            // Times are not compared: every measurement is stamped with the current clock.
            if (m1.Samples?.Count != m2.Samples?.Count)
                return false;

            // Compara ogni sample
            for (int j = 0; j < m1.Samples.Count; j++)
            {
                var s1 = m1.Samples[j];
                var s2 = m2.Samples[j];
                
                if (!SampleEquals(s1, s2))
                    return false;
            }
            
            return true;
        }

        // Helper per comparare Sample (basato su DataModels)
        private bool SampleEquals(Sample s1, Sample s2)
        {
            if (s1 == null && s2 == null) return true;
            // object.Equals compares boxed values by type and value, so 12.0 equals 12.0 but not
            // an int 12; SampleFactory turning ints into doubles keeps both sides the same type.
            if (s1 == null || s2 == null) return false;
            
            // Only the value is compared; the time (always the current clock), sample type, unit,
            // period and accuracy are ignored.
            return Equals(s1.Value, s2.Value);
        }
    }
}
