using System;

namespace Crestron.CynolorMessage
{
    /// <summary>
    /// A CynoLor notification payload.
    /// </summary>	
    public class Notification
    {
        /// <summary>
        /// Gets or sets the severity for this notification.
        /// </summary>
        public string Severity { get; set; }

        /// <summary>
        /// Gets or sets the time notification was created.
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// Gets or sets the content of this notification.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Gets or sets the fault code for this notification.
        /// </summary>
        public int ContentId { get; set; }

        /// <summary>
        /// Not part of ToString output.
        /// </summary>
        public string Version { get; set; }
        
        /// <summary>
        /// Time is formatted with the current culture's default DateTime pattern, so the text
        /// varies between machines.
        /// </summary>
        public override string ToString()
        {
            // Null Severity or Content prints as empty text, for example "Severity: , Time: …".
            return string.Format("Notification: Severity: {0}, Time: {1}, ContentId: {2}, Content: {3}",
                Severity, Time, ContentId, Content);
        }
    }
}
