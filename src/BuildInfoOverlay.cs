/*
 * Loads build metadata (branch, commit, build time, engine version) from a JSON file in
 * StreamingAssets when the component starts, and stores the parsed result in the public buildInfo
 * field once the asynchronous load calls back.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.IO;

public class BuildInfo
{
    public string branch;
    public string commitId;
    public System.DateTime buildTime;
    public string unityVersion;
}

public class BuildInfoOverlay : MonoBehaviour
{
    public BuildInfo buildInfo;

    private void Start()
    {
        string filePath = Path.Combine(Application.streamingAssetsPath, "BuildInfo.json");
        StreamingAssetsAsyncLoader.LoadAsset(filePath, OnBuildInfoLoaded);
    }
    private void OnBuildInfoLoaded(string fileContents)
    {
        // When the content is null, buildInfo is left as it was.
        if (fileContents != null)
        {
            // The converter reads dates written in the JavaScript "new Date(milliseconds)" form
            // into buildTime.
            this.buildInfo = JsonConvert.DeserializeObject<BuildInfo>(fileContents, new JavaScriptDateTimeConverter());
        }
    }
}
