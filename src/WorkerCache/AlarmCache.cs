/*
 * Collects alarms for the current window and sends them, grouped by asset, through the alarm
 * manager client to a named queue. SetAlarm adds an alarm or merges it into one already held for
 * the same asset and code. Flush takes a copy of the window, empties it and sends one snapshot per
 * asset. SetAlarm and Flush share one lock, so an alarm that arrives during a flush waits and
 * lands in the next window.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.AlarmManagerClient;
using System.Collections.Concurrent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.WorkerCache;
public class AlarmCache : IAlarmCache
    {
        private readonly IAlarmManagerClient alarmManagerClient;
        /// <summary>
        /// Keeps the duplicate check and the enqueue or merge in SetAlarm as one step, and keeps
        /// Flush's copy-and-clear from interleaving with them.
        /// </summary>
        private readonly object locker = new();
        /// <summary>
        /// Holds the window's alarms in arrival order. Alarms added through SetAlarm keep at most
        /// one entry for each asset and code pair.
        /// </summary>
        private readonly ConcurrentQueue<Alarm> alarmsInCurrentWindow = new();
        public AlarmCache(IAlarmManagerClient alarmManagerClient)
        {
            // A null client fails here, when the cache is built, and not at the first flush.
            this.alarmManagerClient = alarmManagerClient ?? throw new ArgumentNullException(nameof(alarmManagerClient));
        }
        public void SetAlarm(Alarm newAlarm)
        {
            lock (locker)
            {
                if (!HasSameAlarmGroup(newAlarm))
                {
                    alarmsInCurrentWindow.Enqueue(newAlarm);
                    Logger.Info("Alarm set on cache successfully");
                }
                else
                {
                    Logger.Info("Alarm duplicated - cannot set on cache, merging with existing alarm");
                    // Merging changes the alarm object already in the queue; the new alarm itself
                    // is not stored.
                    MergeAlarms(alarmsInCurrentWindow, newAlarm);
                }
            }
        }
        public bool HasSameAlarmGroup(Alarm newAlarm)
        {
            // Two alarms count as the same only when both the asset and the code match. For
            // example, codes A and B on asset X are both kept, but a second A on X is merged into the first.
            return alarmsInCurrentWindow.Any(existingAlarm =>
            	existingAlarm.AssociatedAsset == newAlarm.AssociatedAsset &&
		        existingAlarm.Code == newAlarm.Code
            );
        }
        private void MergeAlarms(ConcurrentQueue<Alarm> alarmsInCurrentWindow, Alarm newAlarm)
        {
            foreach (var existingAlarm in alarmsInCurrentWindow)
            {
                if (existingAlarm.AssociatedAsset == newAlarm.AssociatedAsset && existingAlarm.Code == newAlarm.Code)
                {
                    foreach (var newParameter in newAlarm.Parameters)
                    {
                        // Parameters are matched by key, and only the first match is joined.
                        var existingParameter = existingAlarm.Parameters.FirstOrDefault(p => p.Key == newParameter.Key);

                        if (existingParameter != null)
                        {
                            existingAlarm.Parameters.Remove(existingParameter);
                            // Values with the same key are joined with "; ". For example, an
                            // existing "lane: 1" merged with a new "lane: 2" gives "lane: 1; 2".
                            // New keys are added unchanged.
                            existingAlarm.Parameters.Add(new Libs.DataModels.Parameter(newParameter.Key, $"{existingParameter.Value}; {newParameter.Value}"));
                        }
                        else
                        {
                            existingAlarm.Parameters.Add(newParameter);
                        }
                    }
                    // The merged alarm takes the start time of the most recent duplicate.
                    existingAlarm.StartTime = newAlarm.StartTime;
                }
            }
        }
        public void SetAlarms(IEnumerable<Alarm> alarms)
        {
            foreach (Alarm alarm in alarms)
            {
                // Each alarm takes the lock separately, so duplicates within one batch are merged
                // into each other.
                SetAlarm(alarm);
            }
        }
        public void Clear()
        {
            while (alarmsInCurrentWindow.TryDequeue(out _)) ;
        }
        public IEnumerable<Alarm> GetAllCurrentAlarms()
        {
            // Returns a list copy, so callers can enumerate it while the queue keeps changing.
            return alarmsInCurrentWindow.ToList();
        }
        public void Flush(string AlarmsOutcomingQueue)
        {
            try
            {
                lock (locker)
                {
                    // Copying and clearing under the same lock means no alarm is counted in two
                    // windows.
                    List<Alarm> currentAlarmsInWindow = GetAllCurrentAlarms().ToList();
                    Clear();
                    if (currentAlarmsInWindow.Any())
                    {
                        // Alarms that share an asset go into one AssetAlarms, so one asset with
                        // five alarms is sent in a single call.
                        var alarmsGroupedByAsset = currentAlarmsInWindow.GroupBy(alarm => alarm.AssociatedAsset);
                        foreach (var alarmsGroup in alarmsGroupedByAsset)
                        {
                            string assetUid = alarmsGroup.Key;
                            List<Alarm> alarmsList = alarmsGroup.ToList();
                            Logger.Info($"Asset: {assetUid}, Alarms: {alarmsList.Count}");
                            foreach (var alarm in alarmsList)
                            {
                                Logger.Info($"Alarm Details for Asset {assetUid}: {GetAlarmDetails(alarm)}");
                            }
                            var assetAlarms = new AssetAlarms()
                            {
                                AssetUid = assetUid,
                                Alarms = alarmsList
                            };
                            // Each asset gets its own call, so three assets in one window give
                            // three sends to the same queue. A failed call puts that asset's alarms
                            // back for the next window and goes on with the other assets.
                            try
                            {
                                alarmManagerClient.SendSnapshots(assetAlarms, AlarmsOutcomingQueue);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex, $"Flush - error sending the alarms of asset {assetUid}.");
                                foreach (var alarm in alarmsList)
                                {
                                    alarmsInCurrentWindow.Enqueue(alarm);
                                }
                            }
                        }
                        // This total also counts alarms that were queued again after a failed
                        // send.
                        Logger.Info($"{currentAlarmsInWindow.Count} Alarms flushed.");
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed send is handled per asset above; any other error here is only logged,
                // and the window stays cleared.
                Logger.Error("Flush - error: " + ex.Message, ex);
            }
        }
        private string GetAlarmDetails(Alarm alarm)
        {
            var details = new StringBuilder();
            foreach (var parameter in alarm.Parameters)
            {
                details.Append($"{parameter.Key}: {parameter.Value}, ");
            }
            if (details.Length > 0)
            {
                // Drops the trailing ", ", so "a: 1, b: 2, " becomes "a: 1, b: 2". An alarm with
                // no parameters gives an empty string.
                details.Length -= 2;
            }
            return details.ToString();
        }
    }
