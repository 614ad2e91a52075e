/*
 * Holds shared constants for mouse and keyboard join handling, plus two read-only records. Each
 * record pairs a key or mouse message with the delegate attached to it.
 */
namespace Crestron.Net.Utils.SystemInput
{
  public class JoinMKDef
  {
    public const ushort AnalogValueMax = 65335;
    public const int Pressed = 1;
    public const int Released = 0;
    public const int MouseMoveRepeatTimerInitInterval = 500;
    public const int MouseMoveRepeatTimerInterval = 5;
    public const int MouseMoveRepeatMaxCount = 12000;
    public const int MouseMoveAccelerationDuration = 2;
    public const int KeyRepeatTimerInitInterval = 500;
    public const int KeyRepeatTimerInterval = 100;
    public const int KeyRepeatMaxCount = 600;
    public const int MaxMouseMove = 30;
    public const int InvalidSliderXYZ = 268435455;
  }

  /// <summary>
  /// Read-only pairing of a virtual key and its trigger with a delegate. Only this assembly can
  /// read the delegate.
  /// </summary>
  public class JoinKeyInfo
  {
    private VK m_vk;
    private JoinMKTrigger m_trigger;
    private KeyJoinDelegate m_delegate;

    /// <summary>
    /// The constructor is internal, so only code in this assembly can create key entries. All three
    /// values are fixed for the object's life.
    /// </summary>
    internal JoinKeyInfo(VK vk, JoinMKTrigger trigger, KeyJoinDelegate del)
    {
      m_vk = vk;
      m_trigger = trigger;
      m_delegate = del;
    }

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

  public sealed class JoinMouseInfo
  {
    private JoinMouseMsgType m_type;
    private int m_iHorzMod;
    private int m_iVertMod;
    private MouseJoinDelegate m_handler;

    /// <summary>
    /// Unlike JoinKeyInfo, any caller can build this record. The horizontal and vertical modifiers
    /// are stored as given and exposed as HorzMoveMod and VertMoveMod.
    /// </summary>
    public JoinMouseInfo(JoinMouseMsgType type, int iHorz, int iVert, MouseJoinDelegate handler)
    {
      m_type = type;
      m_iHorzMod = iHorz;
      m_iVertMod = iVert;
      m_handler = handler;
    }

    public JoinMouseMsgType MsgType
    {
      get { return m_type; }
    }
    public int HorzMoveMod
    {
      get { return m_iHorzMod; }
    }
    public int VertMoveMod
    {
      get { return m_iVertMod; }
    }
    public MouseJoinDelegate MouseJoinDelegate
    {
      get { return m_handler; }
    }
  }
}
