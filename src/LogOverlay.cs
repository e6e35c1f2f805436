/*
 * An on-screen log viewer. Unity's threaded log callback queues entries under a lock, and Update
 * drains the queue into AddLog on the main thread. AddLog shares equal strings through a cache,
 * adds up estimated memory and clears everything once maxSize megabytes is passed. It also records
 * unique condition/stack-trace pairs for collapse mode, counts entries by type and appends visible
 * entries to currentLog. Filter and collapse toggles rebuild currentLog. UpdateLogView fills
 * reused or new rows whenever the updateLogs flag is set. A gesture opens or closes the canvas:
 * three double-taps on mobile, or circles drawn with the mouse elsewhere.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Vector2 = UnityEngine.Vector2;

public class LogOverlay : MonoBehaviour
{
    /// <summary>
    /// In collapse mode, count on the first entry of a condition/stack-trace pair counts its
    /// repeats.
    /// </summary>
    public class Log
    {
        public LogType logType;
        public string condition;
        public string stacktrace;
        public DateTime timestamp;
        public int count = 1;

        /// <summary>
        /// This is a shallow copy, so the copy shares the same string instances.
        /// </summary>
        public Log CreateCopy()
        {
            return (Log)MemberwiseClone();
        }

        /// <summary>
        /// An estimate in bytes: a 10-character condition and a 50-character stack trace give 8 +
        /// 20 + 100 + 4 = 132.
        /// </summary>
        public float GetMemoryUsage()
        {
            // Datetime is a struct that contains 8 Bytes
            // Int contains 4 bytes
            // Each chars takes 2 bytes
            return 8 + condition.Length * 2 + stacktrace.Length * 2 + 4;
        }
    }

    public GameObject oddRow;
    public GameObject evenRow;
    public Sprite errorSprite;
    public Sprite warningSprite;
    public Sprite logSprite;

    public ToggleButton errorToggle;
    public ToggleButton warningToggle;
    public ToggleButton logToggle;

    /// <summary>
    /// The number of completed mouse circles needed before the overlay toggles.
    /// </summary>
    public int numOfCircleToShow = 1;
    /// <summary>
    /// Measured in megabytes and compared with logsMemUsage in AddLog.
    /// </summary>
    public float maxSize = 20; //20 to make it fool proof
    private float logsMemUsage = 0;

    public Canvas overlayCanvas;
    public EventSystem eventSystem;
    public RectTransform rowContainer;

    public Text errorCountText;
    public Text warningCountText;
    public Text logCountText;

    public Text logDetailText;

    [HideInInspector]
    public bool show = false;

    private bool collapse = false;
    private bool showLog = false;
    private bool showWarning = false;
    private bool showError = false;

    private int numOfLogs = 0;
    private int numOfLogsWarning = 0;
    private int numOfLogsError = 0;
    private int numOfCollapsedLogs = 0;
    private int numOfCollapsedLogsWarning = 0;
    private int numOfCollapsedLogsError = 0;

    // This log list for normal log
    private readonly List<Log> logs = new List<Log>();
    
    // This log list for collapsed log.
    // Element in this list is unique, it will be arranged based on the order it appear
    private readonly List<Log> collapsedLogs = new List<Log>();

    // List that represent currently visible log in the log window
    private readonly List<Log> currentLog = new List<Log>();

    // For faster search
    private MultiKeyDictionary<string, string, Log> logsDic = new MultiKeyDictionary<string, string, Log>();

    // Collection of all log which generated from thread
    private readonly List<Log> threadedLogs = new List<Log>();

    private Log selectedLog;
    /// <summary>
    /// AddLog sets this under lock(this), and Update reads and resets it under the same lock.
    /// </summary>
    private bool updateLogs;

    // Gesture to open log window on android
    private readonly List<Vector2> gestureDetector = new List<Vector2>();
    /// <summary>
    /// gestureSum is the net displacement of the traced path, and gestureLength is its total path
    /// length.
    /// </summary>
    private Vector2 gestureSum = Vector2.zero;
    private float gestureLength = 0;
    /// <summary>
    /// Counts circles completed since the last mouse release or reset.
    /// </summary>
    private int gestureCount = 0;

    // Caching Strings (saves GC from allocating the same log strings every time)
    private Dictionary<string, string> cachedString = new Dictionary<string, string>();

    /// <summary>
    /// In the editor the whole object is disabled, so the overlay only runs in player builds.
    /// Errors and warnings are shown at start, while plain logs stay hidden until toggled on.
    /// </summary>
    void Awake()
    {
        if (Application.isEditor)
        {
            gameObject.SetActive(false);
        }

        showError = true;
        showWarning = true;

        errorToggle.isOn = true;
        warningToggle.isOn = true;
    }

    void OnEnable()
    {
        // This callback can fire on any thread, so it only queues entries, and Update processes
        // them.
        Application.logMessageReceivedThreaded += CaptureLogThread;
    }

    void OnDisable()
    {
        Application.logMessageReceivedThreaded -= CaptureLogThread;
    }

    void CaptureLog(string condition, string stacktrace, LogType type)
    {
        var log = new Log
        {
            condition = condition,
            stacktrace = stacktrace,
            logType = type,
            timestamp = DateTime.UtcNow
        };

        AddLog(log);
    }

    /// <summary>
    /// Runs on the main thread, from Update, and changes lists that are not thread-safe.
    /// </summary>
    private void AddLog(Log log)
    {
        float memoryUsed = 0;
        string conditionCached = string.Empty;
        // Equal strings end up sharing one cached instance. Memory is only counted the first time
        // a string is seen, as two bytes per char plus one reference.
        if (!cachedString.TryGetValue(log.condition, out conditionCached))
        {
            conditionCached = log.condition;
            cachedString.Add(conditionCached, conditionCached);
            memoryUsed += string.IsNullOrEmpty(conditionCached) ? 0 : conditionCached.Length * 2;
            memoryUsed += IntPtr.Size;
        }
        string stackTraceCached = string.Empty;
        if (!cachedString.TryGetValue(log.stacktrace, out stackTraceCached))
        {
            stackTraceCached = log.stacktrace;
            cachedString.Add(stackTraceCached, stackTraceCached);
            memoryUsed += string.IsNullOrEmpty(stackTraceCached) ? 0 : stackTraceCached.Length * 2;
            memoryUsed += IntPtr.Size;
        }

        bool logAddedToCurrent = false;

        log.condition = conditionCached;
        log.stacktrace = stackTraceCached;

        memoryUsed += log.GetMemoryUsage();
        // Converts bytes to megabytes.
        logsMemUsage += memoryUsed / 1024f / 1024f;
        // Going over the limit clears every list, and the incoming entry is dropped along with
        // them.
        if (logsMemUsage > maxSize)
        {
            Clear();
            Debug.Log("Memory Usage Reach" + maxSize + " mb So It is Cleared");
            return;
        }

        bool newEntry = false;
        // Duplicates are matched on the exact condition and stack-trace pair. The first entry's
        // count goes up, and the duplicate is still added to the full list below.
        if(logsDic.ContainsKey(conditionCached, stackTraceCached))
        {
            newEntry = false;
            logsDic[conditionCached][stackTraceCached].count++;
        }
        else
        {
            newEntry = true;
            collapsedLogs.Add(log);
            // The MultiKeyDictionary indexer creates the inner dictionary for a new condition.
            logsDic[conditionCached][stackTraceCached] = log;
            if (log.logType == LogType.Log)
            {
                numOfCollapsedLogs++;
            }
            else if (log.logType == LogType.Warning)
            {
                numOfCollapsedLogsWarning++;
            }
            else
            {
                // Every type other than Log and Warning (Error, Assert, Exception) counts as an
                // error.
                numOfCollapsedLogsError++;
            }
        }



        if (log.logType == LogType.Log)
        {
            numOfLogs++;
        }
        else if (log.logType == LogType.Warning)
        {
            numOfLogsWarning++;
        }
        else
        {
            numOfLogsError++;
        }

        logs.Add(log);

        // In collapse mode a repeat does not get a new row, because its count shows on the first
        // entry.
        bool collapsed = collapse && !newEntry;
        if (!collapsed)
        {
            bool hide = false;

            if (log.logType == LogType.Log && !showLog) hide = true;
            if (log.logType == LogType.Warning && !showWarning) hide = true;
            if (log.logType == LogType.Exception && !showError) hide = true;
            if (log.logType == LogType.Assert && !showError) hide = true;
            if (log.logType == LogType.Error && !showError) hide = true;

            if (!hide)
            {
                currentLog.Add(log);
                logAddedToCurrent = true;
            }
        }

        // The refresh flag is raised only when the visible list changed.
        if (logAddedToCurrent)
        {
            lock (this)
            {
                updateLogs = true;
            }
        }
    }

    void CaptureLogThread(string condition, string stacktrace, LogType type)
    {
        var log = new Log
        {
            condition = condition,
            stacktrace = stacktrace,
            logType = type,
            timestamp = DateTime.UtcNow
        };

        lock (threadedLogs)
        {
            threadedLogs.Add(log);
        }
    }

    /// <summary>
    /// Each toggle handler rebuilds the visible list from scratch and marks the view for a refresh
    /// on the next Update.
    /// </summary>
    public void OnCollapseToggled(bool toggle)
    {
        collapse = toggle;
        RecalculateCurrentLogList();
        updateLogs = true;
    }

    public void OnErrorToggled(bool toggle)
    {
        showError = toggle;
        RecalculateCurrentLogList();
        updateLogs = true;
    }

    public void OnWarningToggled(bool toggle)
    {
        showWarning = toggle;
        RecalculateCurrentLogList();
        updateLogs = true;
    }

    public void OnLogToggled(bool toggle)
    {
        showLog = toggle;
        RecalculateCurrentLogList();
        updateLogs = true;
    }

    /// <summary>
    /// Rebuilds currentLog from the unique entries in collapse mode, or from the full list
    /// otherwise, keeping only the types whose toggle is on.
    /// </summary>
    void RecalculateCurrentLogList()
    {
        currentLog.Clear();

        if (collapse)
        {
            for (int i = 0; i < collapsedLogs.Count; i++)
            {
                var log = collapsedLogs[i];

                if (log.logType == LogType.Log && !showLog) continue;
                if (log.logType == LogType.Warning && !showWarning) continue;
                if (log.logType == LogType.Exception && !showError) continue;
                if (log.logType == LogType.Assert && !showError) continue;
                if (log.logType == LogType.Error && !showError) continue;

                currentLog.Add(log);
            }
        }
        else
        {
            for (int i = 0; i < logs.Count; i++)
            {
                var log = logs[i];

                if (log.logType == LogType.Log && !showLog) continue;
                if (log.logType == LogType.Warning && !showWarning) continue;
                if (log.logType == LogType.Exception && !showError) continue;
                if (log.logType == LogType.Assert && !showError) continue;
                if (log.logType == LogType.Error && !showError) continue;

                currentLog.Add(log);
            }
        }

        if (selectedLog != null)
        {
            int logIndex = currentLog.IndexOf(selectedLog);
            if (logIndex == -1)
            {
                Log l = logsDic[selectedLog.condition][selectedLog.stacktrace];
                logIndex = currentLog.IndexOf(l);
            }
            else
            {

            }
        }
    }

    void Update()
    {
        // Order per frame: handle the gesture, drain the queued logs, then redraw if the flag was
        // raised.
        if (isGestureDone())
        {
            if (!this.overlayCanvas.gameObject.activeInHierarchy)
            {
                this.overlayCanvas.gameObject.SetActive(true);
                // The bundled EventSystem is only enabled when the scene has none, which keeps two
                // from running at once.
                if (FindObjectOfType<EventSystem>() == null)
                {
                    this.eventSystem.gameObject.SetActive(true);
                }
            }
            else
            {
                this.overlayCanvas.gameObject.SetActive(false);
                this.eventSystem.gameObject.SetActive(false);
            }
        }

        // Get data from threaded logs
        if (threadedLogs.Count > 0)
        {
            // Holds the queue lock while draining so the logging thread cannot add entries during
            // the loop or before Clear.
            lock (threadedLogs)
            {
                for (int i = 0; i < threadedLogs.Count; i++)
                {
                    var log = threadedLogs[i];
                    AddLog(log);
                }
                threadedLogs.Clear();
            }
        }

        bool updateWindow = false;

        lock (this)
        {
            if (updateLogs)
            {
                updateWindow = true;
                updateLogs = false;
            }
        }

        if (updateWindow)
        {
            UpdateLogView();
        }
    }

    /// <summary>
    /// Fills rows in the order of currentLog. Existing children are reused by index, and new rows
    /// are instantiated only when there are more entries than rows.
    /// </summary>
    void UpdateLogView()
    {
        var group = GetComponent<ToggleGroup>();
        int logRowAdded = 0;
        for (int i = 0; i < currentLog.Count; i++)
        {
            var log = currentLog[i];

            if (log.logType == LogType.Log && !showLog) continue;
            if (log.logType == LogType.Warning && !showWarning) continue;
            if (log.logType == LogType.Exception && !showError) continue;
            if (log.logType == LogType.Assert && !showError) continue;
            if (log.logType == LogType.Error && !showError) continue;

            GameObject row;

            // Instantiate new row or reuse existing
            if (logRowAdded < this.rowContainer.childCount)
            {
                row = this.rowContainer.GetChild(logRowAdded).gameObject;
            }
            else
            {
                // Rows with an even index, starting with the first, use the oddRow prefab. This
                // only applies to newly created rows.
                row = Instantiate(logRowAdded % 2 == 0 ? this.oddRow : this.evenRow);
                row.transform.SetParent(this.rowContainer, false);
            }
            logRowAdded++;

            var logSprite = this.errorSprite;

            if (log.logType == LogType.Warning) logSprite = this.warningSprite;
            else if (log.logType == LogType.Log) logSprite = this.logSprite;

            // Passing null hides the repeat counter when collapse mode is off.
            int? count = null;
            if (collapse)
            {
                count = log.count;
            }
            // Timestamps are stored in UTC and shown in local time, for example "[14:03:07.250]
            // message".
            string logMessage = "[" + log.timestamp.ToLocalTime().ToString("HH:mm:ss.fff") + "] " + log.condition;
            // Turning a row on shows its full text and stack trace in the detail panel and makes
            // it the selected log.
            row.GetComponent<LogRow>().SetRowContent(logSprite, logMessage, log.stacktrace, count, isOn =>
            {
                if (isOn)
                {
                    logDetailText.text = logMessage + "\n" + log.stacktrace;
                    selectedLog = log;
                }
                else
                {
                    selectedLog = null;
                }
            });

            row.GetComponent<Toggle>().group = group;

            // After a rebuild, the row showing the selected log is switched back on.
            if (log == selectedLog)
            {
                row.GetComponent<Toggle>().isOn = true;
            }
        }

        // Surplus rows are destroyed from the end backwards so that the indices of the rows before
        // them stay valid.
        for (int i = this.rowContainer.childCount - 1; i >= logRowAdded; i--)
        {
            Destroy(this.rowContainer.GetChild(i).gameObject);
        }

        // These totals include repeats, whichever mode is active.
        errorCountText.text = numOfLogsError.ToString();
        warningCountText.text = numOfLogsWarning.ToString();
        logCountText.text = numOfLogs.ToString();
    }

    // Gesture
    private bool isGestureDone()
    {
        // On mobile, the gesture needs exactly three touches, all starting this frame with a tap
        // count of 2.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (Input.touches.Length == 3)
            {
                for (int i = 0; i < 3; ++i)
                {
                    if (Input.touches[i].phase != TouchPhase.Began || Input.touches[i].tapCount != 2)
                        return false;
                }

                return true;
            }
            else return false;
        }

        // Releasing the mouse discards the traced path and the circle count.
        if (Input.GetMouseButtonUp(0))
        {
            gestureDetector.Clear();
            gestureCount = 0;
        }
        else if (Input.GetMouseButton(0))
        {
            Vector2 screenPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            // Points are sampled only when the cursor has moved more than 10 pixels since the last
            // one.
            if (gestureDetector.Count == 0 || (screenPos - gestureDetector[gestureDetector.Count - 1]).magnitude > 10)
            {
                gestureDetector.Add(screenPos);
            }
        }

        // At least 10 samples are needed before the path is judged.
        if (gestureDetector.Count < 10)
            return false;
        // Calculate gesture length and direction
        gestureSum = Vector2.zero;
        gestureLength = 0;
        Vector2 prevDelta = Vector2.zero;
        // Goes up to Count-2, so the last segment is left out of the sums.
        for (int i = 0; i < gestureDetector.Count - 2; i++)
        {
            Vector2 delta = gestureDetector[i + 1] - gestureDetector[i];
            float deltaMag = delta.magnitude;
            gestureSum += delta;
            gestureLength += deltaMag;

            float dot = Vector2.Dot(delta, prevDelta);
            // A negative dot product means consecutive segments turned by more than 90 degrees,
            // which resets the gesture.
            if (dot < 0f)
            {
                gestureDetector.Clear();
                gestureCount = 0;
                return false;
            }

            prevDelta = delta;
        }

        // On a 1920×1080 screen, minLength is 750. The path must be longer than 750 pixels and end
        // less than 375 pixels from where it started to count as a circle.
        int minLength = (Screen.width + Screen.height) / 4;

        if (gestureLength > minLength && gestureSum.magnitude < minLength / 2)
        {
            gestureDetector.Clear();
            gestureCount++;
            if (gestureCount >= numOfCircleToShow)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Resets all lists, counters, the string cache and the memory estimate, forces a garbage
    /// collection and marks the view for a redraw.
    /// </summary>
    public void Clear()
    {
        logs.Clear();
        collapsedLogs.Clear();
        currentLog.Clear();
        logsDic.Clear();
        cachedString.Clear();

        numOfLogs = 0;
        numOfLogsWarning = 0;
        numOfLogsError = 0;
        numOfCollapsedLogs = 0;
        numOfCollapsedLogsWarning = 0;
        numOfCollapsedLogsError = 0;
        logsMemUsage = 0;

        GC.Collect();
        selectedLog = null;
        updateLogs = true;
    }
}
