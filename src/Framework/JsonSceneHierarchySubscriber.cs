using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using WebSocketSharp;

namespace Framework
{
    /// <summary>
    /// Websocket event handler which subscribes to scene heirarchy
    /// </summary>
    public class JsonSceneHierarchySubscriber : MainThreadWebSocketBehaviour
    {
        private int sessionCount;

        private StringWriter sw;
        private JsonTextWriter writer;

        /// <summary>
        /// Map of sessionIds to gameObject update callbacks
        /// </summary>
        private Dictionary<string, Action<JContainer>> subscriptions = new Dictionary<string, Action<JContainer>>();

        public JsonSceneHierarchySubscriber()
        {
            this.sw = new StringWriter(new StringBuilder(524288));
            this.writer = new JsonTextWriter(this.sw);
        }

        public override void OnOpen(string sessionId)
        {
            if (this.sessionCount == 0)
            {
                JsonSceneHierarchy.Instance.onSceneUpdated = SceneHierarchyUpdated;
            }

            this.sessionCount++;
        }

        public override void OnMessage(string sessionId, MessageEventArgs e)
        {
            JObject msg = Json.ParseJObject(e.Data);
            switch (msg.Value<string>("type"))
            {
                case "select":
                    // Clear any existing game object selection from this session
                    DeselectGameObject(sessionId);
                    // Create a callback to update the subscribed session with updated JSON
                    Action<JContainer> updateCallback = (goJson) => { GameObjectUpdated(sessionId, goJson); };
                    // Cache the session-callback association so it can be removed on deselection
                    this.subscriptions.Add(sessionId, updateCallback);
                    // Subscribe the callback to the requested game object
                    JsonSceneHierarchy.Instance.SubscribeToGameObject(updateCallback, msg.Value<int>("id"));
                    break;
                case "deselect":
                    DeselectGameObject(sessionId);
                    break;
            }
        }

        private void DeselectGameObject(string sessionId)
        {
            if (this.subscriptions.TryGetValue(sessionId, out var updateCallback))
            {
                this.subscriptions.Remove(sessionId);
                JsonSceneHierarchy.Instance.UnsubscribeFromGameObject(updateCallback);
            }
        }

        public override void OnClose(string sessionId, CloseEventArgs e)
        {
            DeselectGameObject(sessionId);

            this.sessionCount--;

            if (this.sessionCount == 0)
            {
                JsonSceneHierarchy.Instance.onSceneUpdated = null;
            }
        }

        private void SceneHierarchyUpdated(List<Scene> sceneHierarchy)
        {
            // Reset string builder to initial position
            sw.GetStringBuilder().Length = 0;

            this.writer.WriteStartObject();
            this.writer.WritePropertyName("type");
            this.writer.WriteValue("scene");
            this.writer.WritePropertyName("data");
            WriteSceneHierarchy(sceneHierarchy, this.writer);
            this.writer.WriteEndObject();

            Broadcast(this.sw.ToString());
        }

        private void WriteSceneHierarchy(List<Scene> sceneHierarchy, JsonTextWriter writer)
        {
            writer.WriteStartObject();

            foreach (Scene scene in sceneHierarchy)
            {
                writer.WritePropertyName(scene.name);
                writer.WriteStartObject();

                if (scene.isLoaded)
                {
                    HashSet<string> rootNames = new HashSet<string>();
                    foreach (GameObject gameObject in scene.GetRootGameObjects())
                    {
                        WriteGameObject(gameObject, writer, rootNames);
                    }
                }

                writer.WriteEndObject();
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Siblings often share a name; a later one's key takes its instance id, so no key repeats.
        /// </summary>
        private void WriteGameObject(GameObject go, JsonTextWriter writer, HashSet<string> siblingNames)
        {
            writer.WritePropertyName(siblingNames.Add(go.name) ? go.name : go.name + " (" + go.GetInstanceID() + ")");
            writer.WriteStartObject();

            writer.WritePropertyName("_id");
            writer.WriteValue(go.GetInstanceID());

            HashSet<string> childNames = new HashSet<string>();
            foreach (Transform child in go.transform)
            {
                WriteGameObject(child.gameObject, writer, childNames);
            }

            writer.WriteEndObject();
        }

        private void GameObjectUpdated(string sessionId, JContainer goJSON)
        {
            // Try and write string to StringBuilder with some emergency line breaking within long field values
            // to ensure javascript parsing doesn't run out of stack space.

            SendToSession(sessionId,
                Json.ToStringWithEmergencyLongQuoting(new JObject(
                    new JProperty("type", "object"),
                    new JProperty("data", goJSON)
                ), Newtonsoft.Json.Formatting.None));
        }
    }
}
