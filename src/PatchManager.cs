/*
 * Drives the startup screen as a state machine. The steps are a server status check, a forced app
 * update when the bundle is older than the server's client version, registration, maintenance,
 * patch download, and then a tap to start. Each step sets currentState, and the handlers named
 * after each State value do that step's work. Service callbacks either set currentState themselves
 * or leave results in fields such as gotServerStatus for the next Update to act on. Downloads
 * share one command queue with at most maxWorker requests in flight, and patching ends when
 * finishedCommandCount reaches the summary's command count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CodeStage.AntiCheat.ObscuredTypes;
using SimpleJSON;
using UnityEngine;

public class PatchManager : StateMachineBehaviourEx
{
    /// <summary>
    /// Attempt count passed to RequestExecutor for each patch file download; only timed-out
    /// attempts are repeated there.
    /// </summary>
    public int retrys = 3;

    /// <summary>
    /// Upper bound on concurrent downloads, checked by TryNewWorker before it dequeues anything.
    /// </summary>
    public int maxWorker = 4;

    /// <summary>
    /// Holds the last non-test patch version applied by a tester, used to roll back from a test
    /// patch.
    /// </summary>
    public const string PREVIOUS_VERSION_KEY = "previous_version";

    /// <summary>
    /// Volume drop per second during WaitingAnimation; for example, 0.5 fades full volume to
    /// silence in about two seconds.
    /// </summary>
    public float bgmFadeOutSpeed;

    /// <summary>
    /// Chance from 0 to 1 that a successful download is turned into an error; Start forces it to -1
    /// outside the editor, which disables it.
    /// </summary>
    public float simulateErrorPercent;

    /// <summary>
    /// Raised when leaving TouchToStart, before the prompt is hidden.
    /// </summary>
    public event Action onTouchListeners;

    public UIWidget checking;

    public UIPanel progressBar;

    public UIWidget progressBarBg;

    public UILabel percentLabel;

    public UILabel clientPatchVersion;

    public UILabel currentPatchVersion;

    public UILabel bundleVersion;

    public GameObject touchToStart;

    private GameService gameService;

    public GameObject uiRoot;

    private PatchSummary patchSummary;

    /// <summary>
    /// Set by the status callback and consumed by GetServerStatus_Update, which hands the result
    /// from the callback to the per-frame handler.
    /// </summary>
    private bool gotServerStatus = false;

    private ServerStatus serverStatus;

    private string currentClientVersion;

    private PatchService patchService;

    /// <summary>
    /// Commands downloaded, deleted or skipped so far; failed downloads don't count because they
    /// are put back in the queue.
    /// </summary>
    private int finishedCommandCount;

    /// <summary>
    /// Pending commands; entries in flight are dequeued, and failed downloads are added back at the
    /// end.
    /// </summary>
    private Queue<PatchCommand> commands;

    /// <summary>
    /// Bytes received across successful downloads, divided by PatchLength to get the progress
    /// ratio.
    /// </summary>
    private float totalDownload;

    private string maintenanceMessage;

    /// <summary>
    /// Requests currently in flight; each path through TryNewWorker that ends a command decrements
    /// it.
    /// </summary>
    private int workerCount;

    /// <summary>
    /// Full bar length read once in Start, used by Progress to turn a 0 to 1 ratio into a clip
    /// offset.
    /// </summary>
    private float progressBarSize;

    /// <summary>
    /// Taps counted while the maintenance popup is up; reset on each entry to Maintenance.
    /// </summary>
    private int maintenanceTabsCount;

    public const string PATCH_PATH = "patch";

    private const string LOADING_FORMAT = "Loading...{0:p0}";

    private string CurrentClientPatchVersion
    {
        get
        {
            var clientVersion = "0.0.0.0";
            var patchDir = Path.Combine(Application.persistentDataPath, PATCH_PATH);

            if (!Directory.Exists(patchDir))
            {
                if (ObscuredPrefs.HasKey(Keys.PatchVersionKey))
                {
                    ObscuredPrefs.DeleteKey(Keys.PatchVersionKey);
                }

                return clientVersion;
            }

            return ObscuredPrefs.GetString(Keys.PatchVersionKey, clientVersion);
        }
    }

    // Use this for initialization
    void Start()
    {
        // Only the editor keeps simulated download failures; any value not above zero disables
        // them.
        if (!Application.isEditor)
        {
            simulateErrorPercent = -1;
        }

        // Read before Progress is ever set, so the bar's full length is known.
        progressBarSize = progressBar.baseClipRegion.z;
        gameService = GameServiceFactory.Get();
        progressBar.enabled = false;
        percentLabel.enabled = false;
        UpdateClientPatchVersion(CurrentClientPatchVersion);
        currentPatchVersion.enabled = false;
        progressBarBg.enabled = false;
        touchToStart.SetActive(false);
        var currentBundleVersion = new TrackedBundleVersion().current;
        bundleVersion.text = String.Format("ver. {0}", currentBundleVersion.version);
        patchService = PatchServiceFactory.Get();

        if (patchService == null)
        {
            Debug.LogError("PatchService not found");
        }

        // Entering GetServerStatus starts the whole startup flow.
        currentState = State.GetServerStatus;
    }

    /// <summary>
    /// Logs the reason and switches to ShowError, whose popup sends the user back to the status
    /// check.
    /// </summary>
    void GoShowErrorState(string error)
    {
        Debug.LogError(error);
        currentState = State.ShowError;
    }

    private void ShowError_EnterState()
    {
        var popupWindow = PopupWindow.Show(uiRoot, PopupWindow.Layout.OK_ONLY, true, true);

        popupWindow.HeaderLabel = Localization.Get("error_header");

        popupWindow.DescriptionLabel = Localization.Get("try_again_message");

        // OK restarts from the status check rather than retrying the failed step.
        popupWindow.onSelected = delegate { currentState = State.GetServerStatus; };
    }

    /// <summary>
    /// Startup steps; each value may have matching _EnterState, _Update and _ExitState handlers in
    /// this class.
    /// </summary>
    enum State
    {
        GetServerStatus,
        GetPatchSummary,
        Maintenance,
        UpdatePatch,
        UpdatePatchError,
        Register,
        TouchToStart,
        WaitingAnimation,
        RegistrationError,
        ShowError,
    }

    void UpdateClientPatchVersion(string patchVersion)
    {
        clientPatchVersion.enabled = true;

        clientPatchVersion.text = String.Format("patch. {0}", patchVersion);
    }

    /// <summary>
    /// Clears the flag before the request so an earlier round's result isn't acted on. Errors go
    /// straight to ShowError, while a success stores the returned values before raising the flag.
    /// </summary>
    void GetServerStatus_EnterState()
    {
        gotServerStatus = false;

        var clientPatchVersion = CurrentClientPatchVersion;

        patchService.GetServerStatus(
            clientPatchVersion,
            (error, serverStatus, message, currentClientVersion) =>
            {
                if (error != null)
                {
                    GoShowErrorState(error);
                }
                else
                {
                    gotServerStatus = true;
                    this.serverStatus = serverStatus;
                    maintenanceMessage = message;
                    this.currentClientVersion = currentClientVersion;
                }
            }
        );
    }

    void GetServerStatus_Update()
    {
        // Runs once per result: the flag is cleared right away, so the popup or state change
        // happens a single time.
        if (gotServerStatus)
        {
            gotServerStatus = false;
            var currentBundleVersion = new TrackedBundleVersion().current;

            // An installed bundle older than the version the server reports blocks the flow with a
            // popup that has no button, so nothing moves on from here.
            if (currentBundleVersion < new TrackedBundleVersionInfo(currentClientVersion, -1))
            {
                var popupWindow = PopupWindow.Show(uiRoot, PopupWindow.Layout.NO_BUTTON, true, true);

                popupWindow.HeaderLabel = Localization.Get("new_version_available");

                popupWindow.DescriptionLabel = Localization.Get("need_to_update_app");
            }
            else if (String.IsNullOrEmpty(Player.Instance.UserId))
            {
                // Users without a stored id register first; the registration callback then picks
                // the next state the same way as below.
                currentState = State.Register;
            }
            else
            {
                SelectStateAfterRegistration();
            }
        }
    }

    /// <summary>
    /// Maps the stored serverStatus to the next state and is shared by the status check and the
    /// registration callback. Maintenance is skipped for players with the pass flag, which
    /// Maintenance_Update can set.
    /// </summary>
    private void SelectStateAfterRegistration()
    {
        switch (serverStatus)
        {
            case ServerStatus.READY:
                currentState = State.TouchToStart;
                break;

            case ServerStatus.NEW_PATCH_AVAILABLE:
                currentState = State.GetPatchSummary;
                break;

            case ServerStatus.MAINTENANCE:
                if (!Player.Instance.IsPassMaintenanceMode)
                {
                    currentState = State.Maintenance;
                }
                else
                {
                    currentState = State.TouchToStart;
                }

                break;

            default:
                // Unknown statuses only log, leaving currentState unchanged.
                Debug.LogError("unknow server status:" + serverStatus);
                break;
        }
    }

    private void Maintenance_EnterState()
    {
        maintenanceTabsCount = 0;
        var popupWindow = PopupWindow.Show(uiRoot, PopupWindow.Layout.OK_ONLY, true, true);

        popupWindow.HeaderLabel = Localization.Get("server_maintenance_title");

        popupWindow.DescriptionLabel = maintenanceMessage;

        // OK rechecks status; if the pass flag was set in the meantime, the query carries
        // tester=true and maintenance leads to TouchToStart.
        popupWindow.onSelected = delegate { currentState = State.GetServerStatus; };
    }

    private void Maintenance_Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // Only the seventh tap triggers the user data sync, and later taps don't repeat it
            // because the count moves past 7. The returned passMaintenanceMode flag takes effect
            // on the next status check.
            if (++maintenanceTabsCount == 7)
            {
                Debug.LogWarning("Start User Data Sync");
                gameService.SyncData(GameDataFlags.USER, delegate(string error, JSONNode data)
                {
                    Player.Instance.IsPassMaintenanceMode = data["user"]["passMaintenanceMode"].AsBool;
                    Debug.LogWarning("User Data Synced: " + data);
                });
            }
        }
    }

    /// <summary>
    /// The checking indicator is turned off here and on again by GetPatchSummary while it waits.
    /// </summary>
    private void GetServerStatus_ExitState()
    {
        checking.enabled = false;
    }

    private void GetPatchSummary_EnterState()
    {
        checking.enabled = true;
        var clientPatchVersion = CurrentClientPatchVersion;
        patchService.GetPatchSummary(
            clientPatchVersion,
            delegate(string error, PatchSummary patchSummary)
            {
                if (error == null)
                {
                    if (Player.IsTester && ObscuredPrefs.HasKey(PREVIOUS_VERSION_KEY))
                    {
                        var curVersion = new Version(CurrentClientPatchVersion);
                        var newVersion = new Version(patchSummary.PatchVersion);

                        if (curVersion > newVersion)
                        {
                            ObscuredPrefs.SetString(Keys.PatchVersionKey, ObscuredPrefs.GetString(PREVIOUS_VERSION_KEY));
                            ObscuredPrefs.DeleteKey(PREVIOUS_VERSION_KEY);
                            currentState = State.GetServerStatus;
                            return;
                        }
                    }

                    // The queue and counters are rebuilt only for a new patch version, so
                    // re-entering after an error with the same summary resumes where it stopped.
                    // TouchToStart clears patchSummary, so the next patch starts fresh; queue
                    // order follows the HashSet's enumeration.
                    if (this.patchSummary == null || !this.patchSummary.PatchVersion.Equals(patchSummary.PatchVersion))
                    {
                        totalDownload = 0;
                        finishedCommandCount = 0;
                        workerCount = 0;
                        commands = new Queue<PatchCommand>(patchSummary.Commands);
                    }
                    this.patchSummary = patchSummary;
                    currentState = State.UpdatePatch;
                }
                else
                {
                    GoShowErrorState(error);
                }
            }
        );
    }

    private void GetPatchSummary_ExitState()
    {
        checking.enabled = false;
    }

    private void UpdatePatch_EnterState()
    {
        // The bar restarts at 0 on each entry, including after a download error; the next
        // completed download redraws it from totalDownload.
        Progress = 0;
        currentPatchVersion.text = "Patch " + patchSummary.PatchVersion;
        currentPatchVersion.enabled = true;
        percentLabel.enabled = true;
        progressBar.enabled = true;
        progressBarBg.enabled = true;
    }

    /// <summary>
    /// Maps the 0 to 1 ratio onto the panel's horizontal clip offset; with a bar length of 400, a
    /// ratio of 0.25 sets clipOffset.x to 100.
    /// </summary>
    private float Progress
    {
        get
        {
            return (float)(progressBar.clipOffset.x / progressBarSize);
        }
        set
        {
            var clipOffset = progressBar.clipOffset;
            clipOffset.x = value * progressBarSize;
            progressBar.clipOffset = clipOffset;
        }
    }

    /// <summary>
    /// Starts at most one new request per frame while commands remain unfinished. Once all are
    /// finished it stores the patch version, and for testers it also records that version as the
    /// rollback point unless it is a test patch.
    /// </summary>
    private void UpdatePatch_Update()
    {
        if (finishedCommandCount < patchSummary.Commands.Count)
        {
            TryNewWorker();
        }
        else
        {
            ObscuredPrefs.SetString(Keys.PatchVersionKey, patchSummary.PatchVersion);
            UpdateClientPatchVersion(patchSummary.PatchVersion);
            if (Player.IsTester && !patchSummary.IsTestPatch)
            {
                ObscuredPrefs.SetString(PREVIOUS_VERSION_KEY, patchSummary.PatchVersion);
            }

            currentState = State.TouchToStart;
        }
    }

    /// <summary>
    /// Dequeues one command and runs it, keeping workerCount and finishedCommandCount in step, so
    /// every command ends either finished or back in the queue. It returns without work when
    /// maxWorker requests are busy or when the queue is empty while others are still in flight.
    /// </summary>
    private void TryNewWorker()
    {
        if (workerCount >= maxWorker)
        {
            return;
        }

        if (commands.Count == 0)
        {
            return;
        }

        workerCount++;

        var command = commands.Dequeue();

        if (command.command.Equals(PatchCommand.Command.Download))
        {
            var patchDir = Path.Combine(Application.persistentDataPath, PATCH_PATH);
            var filePath = Path.Combine(patchDir, command.filePath);

            // Paths from the summary that resolve outside the patch folder are skipped but counted
            // as finished, so completion can still be reached.
            if (!IsInsideFolder(patchDir, filePath))
            {
                Debug.LogWarning("Invalid patch file path: " + command.filePath);
                workerCount--;
                finishedCommandCount++;
                return;
            }

            var urlBuilder = new System.UriBuilder(patchSummary.DownloadUrl);
            var fileParam = "file=" + Uri.EscapeUriString(command.filePath);

            if (urlBuilder.Query != null && urlBuilder.Query.Length > 1)
            {
                urlBuilder.Query = urlBuilder.Query.Substring(1) + "&" + fileParam;
            }
            else
            {
                urlBuilder.Query = fileParam;
            }

            RequestExecutor.Execute(urlBuilder.ToString(),
                delegate(string error, string text, byte[] bytes)
                {
                    // Editor only: turns a fraction of responses into failures to exercise the
                    // error path.
                    if (simulateErrorPercent > 0 && UnityEngine.Random.value < simulateErrorPercent)
                    {
                        error = "Simulate Error";
                    }

                    // Failed files go back to the queue, and the error popup opens only once even
                    // if several workers fail.
                    if (error != null)
                    {
                        Debug.LogError(error);
                        commands.Enqueue(command);
                        workerCount--;

                        if (
                            !currentState.Equals(
                                State.UpdatePatchError)
                            )
                        {
                            currentState = State.UpdatePatchError;
                        }
                    }
                    else
                    {
                        // Progress counts bytes received against PatchLength; 300 of 1000 bytes
                        // gives 0.3, shown in the label as about 30%.
                        totalDownload += bytes.Length;
                        var progress = totalDownload / patchSummary.PatchLength;
                        Progress = progress;
                        percentLabel.text = String.Format(LOADING_FORMAT, progress);
                        // Creates any missing parent folders before writing.
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath));

                        // Paths containing images, Audios or Bgms (case-sensitive) are written as
                        // received; all others are decrypted with Server.Decrypt and stored
                        // through Player.EncryptToFile.
                        if (!filePath.Contains("images") && !filePath.Contains("Audios") && !filePath.Contains("Bgms"))
                        {
                            Player.EncryptToFile(filePath, Server.Decrypt(bytes));
                        }
                        else
                        {
                            using (var fs = File.Open(filePath, FileMode.Create))
                            {
                                fs.Write(bytes, 0, bytes.Length);
                                fs.Flush();
                            }
                        }

                        workerCount--;
                        finishedCommandCount++;
                    }
                }, 30f, retrys, null);
        }
        else if (command.command.Equals(PatchCommand.Command.Delete))
        {
            // Delete paths are resolved against persistentDataPath itself, not the patch folder,
            // and checked against it; a missing file is not an error.
            var fullpath = Path.Combine(Application.persistentDataPath, command.filePath);

            if (!IsInsideFolder(Application.persistentDataPath, fullpath))
            {
                Debug.LogWarning("Invalid patch file path: " + command.filePath);
            }
            else if (File.Exists(fullpath))
            {
                File.Delete(fullpath);
            }

            // Delete refreshes the label without adding bytes, so the ratio stays the same.
            var progress = totalDownload / patchSummary.PatchLength;
            percentLabel.text = String.Format(LOADING_FORMAT, progress);
            workerCount--;
            finishedCommandCount++;
        }
        else
        {
            // Unknown commands are counted as finished, so they don't stall completion.
            Debug.LogWarning("Unknown command type: " + command.command);
            workerCount--;
            finishedCommandCount++;
        }
    }

    /// <summary>
    /// Normalizes both paths with Path.GetFullPath, which resolves .. segments, and requires the
    /// target to begin with the base plus one separator. The separator keeps patch2/x from matching
    /// patch, and the base folder itself never matches; the ordinal comparison is case-sensitive.
    /// </summary>
    private static bool IsInsideFolder(string baseDir, string path)
    {
        var root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
            + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
    }

    private void UpdatePatch_ExitState()
    {
        currentPatchVersion.enabled = false;
        progressBar.enabled = false;
        percentLabel.enabled = false;
        progressBarBg.enabled = false;
    }

    private void UpdatePatchError_EnterState()
    {
        var popupWindow = PopupWindow.Show(uiRoot, PopupWindow.Layout.OK_ONLY, false, true);

        // OK goes back to UpdatePatch, which keeps the queue with the failed file added back.
        popupWindow.onSelected = delegate { currentState = State.UpdatePatch; };
    }

    private void Register_EnterState()
    {
        gameService.RequestRegistrationKey(
            delegate(string error, string registrationKey)
            {
                if (error != null)
                {
                    currentState = State.RegistrationError;
                }
                else
                {
                    // Sends the standard time zone name and the current UTC offset in
                    // milliseconds, held in timestamp; an offset of +9 hours gives 32400000.
                    var timezone = TimeZone.CurrentTimeZone.StandardName;
                    var timezoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                    var timestamp = (int)timezoneOffset.TotalMilliseconds;
                    var registrationToken = RegistrationTokenGenerator.Generate(registrationKey, timezone, timestamp);
                    var language = SelectLanguage.GetLanguageCode(Localization.language);
                    gameService.Register(
                        registrationKey,
                        registrationToken,
                        language,
                        timezone,
                        timestamp,
                        Player.Instance.PlayerSex,
                        delegate(string registerError, string userid)
                        {
                            if (registerError != null)
                            {
                                currentState = State.RegistrationError;
                            }
                            else
                            {
                                // A new user id removes the locally persisted inventory file
                                // before the id is stored.
                                if (File.Exists(Keys.PersistenceInventoryFilepath))
                                {
                                    File.Delete(Keys.PersistenceInventoryFilepath);
                                }

                                Player.Instance.UserId = userid;
                                // Continues with the server status fetched before registration.
                                SelectStateAfterRegistration();
                            }
                        }
                    );
                }
            }
        );
    }

    private void RegistrationError_EnterState()
    {
        var popupWindow = PopupWindow.Show(uiRoot, PopupWindow.Layout.OK_ONLY, false, true);

        // OK retries the whole registration, starting with a new key request.
        popupWindow.onSelected = delegate { currentState = State.Register; };
    }

    private void TouchToStart_EnterState()
    {
        // Clearing the summary makes the next GetPatchSummary rebuild the queue and counters.
        patchSummary = null;
        touchToStart.SetActive(true);
    }

    private void TouchToStart_Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            currentState = State.WaitingAnimation;
        }
    }

    private void TouchToStart_ExitState()
    {
        if (onTouchListeners != null)
        {
            onTouchListeners();
        }

        touchToStart.SetActive(false);
    }

    void WaitingAnimation_Update()
    {
        // Lowers the attached AudioSource volume each frame by bgmFadeOutSpeed per second of frame
        // time.
        if (audio.volume > 0)
        {
            audio.volume -= Time.deltaTime * bgmFadeOutSpeed;
        }
    }

    /// <summary>
    /// Writes pending ObscuredPrefs values, such as the patch version, when the app is paused.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            ObscuredPrefs.Save();
        }
    }
}
