namespace Crestron.Net.Utils.SystemInput
{
    // Define KeyMod struct
    internal class KeyModInfo
    {
        // Data
        //
        private KeyMod m_mod;
        private KeyModDelegate m_delegate;

        internal KeyModInfo(KeyMod mod, KeyModDelegate del)
        {
            m_mod = mod;
            m_delegate = del;
        }

        // Properties
        //
        public KeyMod KeyMod
        {
            get { return m_mod; }
        }

        internal KeyModDelegate KeyModDelegate
        {
            get { return m_delegate; }
        }
    }//EOC KeyModInfo


    /// <summary>
    /// Pairs a VK and a JoinMKTrigger with a delegate. The constructor is internal, so only this
    /// assembly creates instances, and none of the values change afterward.
    /// </summary>
    public class JoinKeyInfo
    {
        // Data
        //
        private VK m_vk;
        private JoinMKTrigger m_trigger;
        private KeyJoinDelegate m_delegate;

        // Constructors
        //
        internal JoinKeyInfo(
            VK vk,
            JoinMKTrigger trigger,
            KeyJoinDelegate del)
        {
            m_vk = vk;
            m_trigger = trigger;
            m_delegate = del;
        }

        // Properties
        //
        public VK VK
        {
            get { return m_vk; }
        }

        public JoinMKTrigger Trigger
        {
            get { return m_trigger; }
        }

        internal KeyJoinDelegate KeyJoinDelegate
        {
            get { return m_delegate; }
        }
    }
}
