/*
 * Lists mode values numbered by position from User as 0, so inserting a member anywhere but the
 * end shifts the number of every later member.
 */
using System.Runtime.Serialization;

namespace Crestron.Component.Models
{
    public enum Mode
    {
        User, OOTB, ZoomRoom, Appspace, Gingco, SpaceConnect, NfsRendezvous, SharingCloud, Teem, Robin, EMS, SkypeRoom, TeamsAudio, FixedOperation, CrestronHome, SpaceIQ,NewWave,MicrosoftTeams,AskCody,IndoorFinders,
		/// <summary>
		/// EnumMember gives TwentyTwoMilesADSignLegacy the serialized name 22MilesADSign for
		/// serializers that honor it, such as DataContractSerializer, because an identifier cannot
		/// begin with a digit.
		/// </summary>
		CrestronGeneralWeb, MicrosoftTeamspanels, MatrixBooking, KardhamDigitalBuilding, PepperDashConnect, CloudBooking, iOfficeHummingBird,OfficeSpace, [EnumMember(Value = "22MilesADSign")] TwentyTwoMilesADSignLegacy, TwentyTwoMilesADSign, ZoomRoomAndroid, Korbyt,
        Smartway2, DoorTablet, Meeting4Display, HotDeskOOTB,CrestronDeskBooking, WinZrc
    }    
}
