using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Obrotec.Logging;
using Microsoft.Extensions.Logging;

namespace RalroTia.Api.Cameras;

/// <summary>
/// Runs camera commands one at a time per key. While a command for a key runs, only the newest
/// command given for that key waits; older waiting ones are dropped, so a burst of slider moves
/// ends with the last value without queueing every step.
/// </summary>
public sealed class ThrottleCommandManager
{
    private readonly ILogger _logger = LogFactory.CreateLogger<ThrottleCommandManager>();
    private readonly object _lock = new();
    private readonly HashSet<string> _running = new();
    private readonly Dictionary<string, Func<Task>> _pending = new();

    public void ExecuteCommand(Func<Task> command, string key)
    {
        lock (_lock)
        {
            if (_running.Contains(key))
            {
                _pending[key] = command;
                return;
            }
            _running.Add(key);
        }
        _ = Task.Run(() => Run(command, key));
    }

    private async Task Run(Func<Task> command, string key)
    {
        while (command != null)
        {
            try
            {
                await command();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Command '{CommandKey}' failed. {ErrorType}: {ErrorMessage}", key, ex.GetType().Name, ex.Message);
            }

            lock (_lock)
            {
                if (!_pending.Remove(key, out command))
                    _running.Remove(key);
            }
        }
    }
}
