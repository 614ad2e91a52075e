/*
 * Polls a device for a fixed set of six camera values and reports them once. FetchLoop calls the
 * sendUpdateRequest delegate and then waits up to ten seconds for replies. Replies arrive from
 * another caller through HandleInfoReceived, which writes them into the shared receivedInfo map.
 * When every expected key is present, the loop raises OnAllInfoReceived with a copy of the map and
 * ends; otherwise it clears the map and sends again. Start launches the loop on the thread pool,
 * and Stop cancels it and waits for it to end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public class CUpdateRequest
{
    private readonly Func<bool> sendUpdateRequest;
    private readonly Action<string> log;
    private CancellationTokenSource cancellationTokenSource;
    private Task fetchTask;

    private readonly TimeSpan timeout = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Keys must match the text given to HandleInfoReceived exactly, including case, because the
    /// default HashSet comparer is used; the completion test compares counts against this set.
    /// </summary>
    private readonly HashSet<string> expectedKeys = new HashSet<string>
    {
        "Software Version",
        "IP Address",
        "Person Count change",
        "People Count",
        "PIP Status",
        "Camera Mode"
    };

    private readonly ConcurrentDictionary<string, string> receivedInfo = new ConcurrentDictionary<string, string>();

    public event Action<Dictionary<string, string>> OnAllInfoReceived;

    public CUpdateRequest(Func<bool> sendUpdateRequest, Action<string> log = null)
    {
        this.sendUpdateRequest = sendUpdateRequest ?? throw new ArgumentNullException(nameof(sendUpdateRequest));
        this.log = log ?? (_ => { });
    }

    public void Start()
    {
        // Calling Start while a loop is still running is ignored, so only one FetchLoop runs at a
        // time.
        if (fetchTask != null && !fetchTask.IsCompleted)
        {
            log("Fetcher already running.");
            return;
        }

        cancellationTokenSource = new CancellationTokenSource();
        fetchTask = Task.Run(() => FetchLoop(cancellationTokenSource.Token));
    }

    public void Stop()
    {
        cancellationTokenSource?.Cancel();
        // Blocks until FetchLoop returns. FetchLoop catches its own cancellation and errors, so
        // this wait returns without throwing.
        fetchTask?.Wait();
    }

    public void HandleInfoReceived(string key, string value)
    {
        if (expectedKeys.Contains(key))
        {
            // The same key sent twice only replaces the value, so duplicates never push the count
            // past expectedKeys.Count.
            receivedInfo[key] = value;
            log($"Received: {key} = {value}");
        }
    }

    private async Task FetchLoop(CancellationToken token)
    {
        try
        {
            while (!token.IsCancellationRequested)
            {
                // Cleared at the start of each attempt so values from an earlier, timed-out round
                // do not count toward completion.
                receivedInfo.Clear();
                log("Sending UpdateRequest: 0x0D...");

                if (!sendUpdateRequest())
                {
                    log("Failed to send UpdateRequest.");
                    // Cancelling during this one-second pause throws TaskCanceledException, which
                    // the catch below turns into a log line.
                    await Task.Delay(1000, token);
                    continue;
                }

                // With 200 ms polling below, a ten-second deadline gives about fifty completion
                // checks per attempt.
                var deadline = DateTime.Now + timeout;

                while (DateTime.Now < deadline)
                {
                    if (token.IsCancellationRequested)
                        return;

                    // For example, if five of the six keys arrive, this never matches, the
                    // deadline passes and the whole request is sent again.
                    if (receivedInfo.Count == expectedKeys.Count)
                    {
                        log("All camera info received.");
                        // Handlers receive a separate Dictionary copy, and the return ends the
                        // loop, so a successful round is reported exactly once per Start.
                        OnAllInfoReceived?.Invoke(new Dictionary<string, string>(receivedInfo));
                        return;
                    }

                    await Task.Delay(200, token);
                }

                log("Timeout reached. Not all info received. Retrying...");
            }
        }
        catch (TaskCanceledException)
        {
            log("FetchLoop cancelled.");
        }
        catch (Exception ex)
        {
            log($"Unexpected error in FetchLoop: {ex}");
        }
    }
}
