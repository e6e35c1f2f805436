/*
 * Holds every sequence prototype by id. The constructor registers the five built-ins, and
 * DeserialiseJsonConfig adds the prototypes read from the JSON config. Both go through
 * RegisterSequencePrototype, which refuses a repeated id, so whichever prototype registers an id
 * first keeps it. Lookups go through TryGetSequencePrototype or AllSequences.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Framework {
public class FusionCoreSequenceDatabase : JsonConfigSingleton<FusionCoreSequenceDatabase, JObject> {

    private Dictionary<string, FusionCoreSequencePrototype> registeredSequences;

    public readonly FusionCoreSequencePrototype SingleColorState;
    public readonly FusionCoreSequencePrototype SingleColorFlash;
    public readonly FusionCoreSequencePrototype MultiColorChase;
    public readonly FusionCoreSequencePrototype MultiColorBounce;
    public readonly FusionCoreSequencePrototype MultiColorFill;

    public FusionCoreSequenceDatabase() : base() {
        registeredSequences = new Dictionary<string, FusionCoreSequencePrototype>();

        #region Built-in sequence prototypes
        // These fields hold the same objects as the static BuiltInFusionCoreSequences fields, so
        // changes to their events show up in both places. A field would be null if its id were
        // already registered.
        SingleColorState = RegisterSequencePrototype(BuiltInFusionCoreSequences.SingleColorState.id, BuiltInFusionCoreSequences.SingleColorState);
        SingleColorFlash = RegisterSequencePrototype(BuiltInFusionCoreSequences.SingleColorFlash.id, BuiltInFusionCoreSequences.SingleColorFlash);
        MultiColorChase = RegisterSequencePrototype(BuiltInFusionCoreSequences.MultiColorChase.id, BuiltInFusionCoreSequences.MultiColorChase);
        MultiColorBounce = RegisterSequencePrototype(BuiltInFusionCoreSequences.MultiColorBounce.id, BuiltInFusionCoreSequences.MultiColorBounce);
        MultiColorFill = RegisterSequencePrototype(BuiltInFusionCoreSequences.MultiColorFill.id, BuiltInFusionCoreSequences.MultiColorFill);
        #endregion Built-in sequence prototypes
    }

    public override string ConfigFileName => "Client/KeepInProduction/fusionCoreSequence.json";

    public IEnumerable<FusionCoreSequencePrototype> AllSequences => registeredSequences.Values;

    protected override void DeserialiseJsonConfig(JObject configAsJObject) {

        // Expects a top-level sequences object. Its keys become prototype ids, and each value
        // holds clipLength, used as the pass length in seconds, and an events array.
        foreach (var sequenceEntry in (JObject)configAsJObject["sequences"]) {
            // Process each sequence
            var sequenceName = sequenceEntry.Key;
            var clipLength = sequenceEntry.Value["clipLength"].Value<float>();

            var sequencePrototype = new FusionCoreSequencePrototype(sequenceName, clipLength);

            // Events are added through Add, so their order in the JSON doesn't matter; they end up
            // sorted by time.
            foreach (var sequenceEvent in sequenceEntry.Value["events"].Value<JArray>()) {
                var sequenceEventObj = (JObject)sequenceEvent;

                // Process event type
                var eventType = sequenceEventObj["type"].Value<string>();

                // ToObject fills the event's public fields by property name. An event whose type
                // is not led, audio or vib is skipped without any message.
                switch (eventType)
                {
                    case "led":
                        sequencePrototype.Add(sequenceEventObj.ToObject<LedSequenceEvent>());
                        break;

                    case "audio":
                        sequencePrototype.Add(sequenceEventObj.ToObject<AudioSequenceEvent>());
                        break;

                    case "vib":
                        sequencePrototype.Add(sequenceEventObj.ToObject<VibrationSequenceEvent>());
                        break;
                }
            }

            RegisterSequencePrototype(sequenceName, sequencePrototype);
        }
    }


    /// <summary>
    /// Returns the prototype on success. On a duplicate id it logs an error and returns null, and
    /// the earlier entry stays in place.
    /// </summary>
    public FusionCoreSequencePrototype RegisterSequencePrototype(string sequenceId, FusionCoreSequencePrototype sequencePrototype) {
        if (registeredSequences.ContainsKey(sequenceId)) {
            Debug.LogError("FusionCoreSequenceDatabase: Tried to register duplicate sequence prototype " + sequenceId);
            return null;
        }
        registeredSequences.Add(sequenceId, sequencePrototype);
        return sequencePrototype;
    }

    public bool TryGetSequencePrototype(string sequenceId, out FusionCoreSequencePrototype sequencePrototype) {
        return registeredSequences.TryGetValue(sequenceId, out sequencePrototype);
    }
}
}
