/*
 * Invitation request: the email to invite, whether to send a message and the URL to redirect to.
 */
namespace Crestron.Utilities.CustomAuthorization.Models
{
    public class Invitee
    {
        public string invitedUserEmailAddress { get; set; }
        public bool sendInvitationMessage { get; set; }
        public string inviteRedirectUrl { get; set; }
    }
}
