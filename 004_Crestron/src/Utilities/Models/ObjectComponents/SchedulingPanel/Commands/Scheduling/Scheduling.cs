/*
 * Command-side scheduling state: two connection status strings, plus Google, Exchange and remote
 * meeting command members that each stay null until set.
 */
namespace Crestron.Utilities.Models.ObjectComponents.SchedulingPanel.Commands.Scheduling
{
    public class Scheduling
    {
        public string ConnectionStatus { get; set; }
        public string ConnectionStatusMessage { get; set; }
        public Google.Google Google { get; set; }
        public Exchange.Exchange Exchange { get; set; }
        public RemoteMeetingCommand.RemoteMeetingCommand RemoteMeetingCommand { get; set; }
    }
}
