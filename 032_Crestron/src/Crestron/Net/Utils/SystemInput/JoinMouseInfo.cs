/*
 * Immutable record that pairs a JoinMouseMsgType with a horizontal and a vertical modifier and a
 * MouseJoinDelegate handler. All four values are set once in the constructor and exposed only
 * through read-only properties.
 */
namespace Crestron.Net.Utils.SystemInput
{
    public sealed class JoinMouseInfo
    {
        JoinMouseMsgType m_type;
        int m_iHorzMod;
        int m_iVertMod;

        MouseJoinDelegate m_handler;


        /// <summary>
        /// iHorz and iVert are stored as given, with no range check, and are returned by
        /// HorzMoveMod and VertMoveMod.
        /// </summary>
        public JoinMouseInfo( JoinMouseMsgType type, int iHorz, int iVert, MouseJoinDelegate handler )
        {
            m_type        = type;
            m_iHorzMod    = iHorz;
            m_iVertMod    = iVert;
            // The handler is not checked, so MouseJoinDelegate can return null.
            m_handler     = handler;
        }

        public JoinMouseMsgType MsgType
        {
            get
            {
                return m_type;
            }
        }
        public int HorzMoveMod
        {
            get
            {
                return m_iHorzMod;
            }
        }
        public int VertMoveMod
        {
            get
            {
                return m_iVertMod;
            }
        }
        public MouseJoinDelegate MouseJoinDelegate
        {
            get
            {
                return m_handler;
            }
        }
    }
}
