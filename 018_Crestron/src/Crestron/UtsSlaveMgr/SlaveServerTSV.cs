using System;
using System.Drawing;
using System.Windows.Forms;
using Crestron.Net.Socket;
using Crestron.Net.Utils;

namespace Crestron.UtsSlaveMgr
{
    /// <summary>
    /// Touch screen slave. Joins from the panel go to the firmware; a calibration request from the
    /// firmware opens the calibration window, and the panel's target and status joins drive it.
    /// </summary>
    class SlaveServerTSV : SlaveServerBase
    {
        internal CalibWnd m_calibWnd;

        public SlaveServerTSV(IpcServer ipcServer, MainWindow mainWindow, SlaveType type)
            : base(ipcServer, mainWindow, type)
        {
        }

        public override void Initialize()
        {
            StartListen((int)TcpPort.TSV);
        }

        /// <summary>
        /// A start value of 1 opens the window at (left, top) and asks the panel to calibrate;
        /// any other value closes it.
        /// </summary>
        public override void RequestCalibration(int iLeft, int iTop, int iStart)
        {
            RunOnUi(() =>
            {
                if (m_calibWnd != null)
                {
                    m_calibWnd.Close();
                    m_calibWnd = null;
                }
                if (iStart == 1)
                {
                    m_calibWnd = new CalibWnd();
                    m_calibWnd.Location = new Point(iLeft, iTop);
                    m_calibWnd.Show();
                }
            });
            if (iStart == 1)
            {
                SendDigital((int)Digital.System_Touch_Cal, 1);
                SendDigital((int)Digital.System_Touch_Cal, 0);
            }
        }

        protected override void OnDigital(TcpCipEventArgs args)
        {
            m_ipcServer.OnDigitalSlave((Digital)args.CnsMsg.MsgId, (short)args.CnsMsg.IntValue, m_slaveType);
        }

        protected override void OnAnalog(TcpCipEventArgs args)
        {
            if ((Analog)args.CnsMsg.MsgId == Analog.System_Touch_Cal_Stat && m_calibWnd != null)
            {
                switch (args.CnsMsg.IntValue)
                {
                    case CalibDef.Calib_Stat_Idle:
                        m_calibWnd.OnCalibSucceeded();
                        break;
                    case CalibDef.Calib_Stat_Error:
                        m_calibWnd.OnCalibFailed();
                        break;
                }
            }
            m_ipcServer.OnAnalogSlave((Analog)args.CnsMsg.MsgId, (short)args.CnsMsg.IntValue, m_slaveType);
        }

        /// <summary>
        /// The target join carries "x,y" in screen pixels.
        /// </summary>
        protected override void OnSerial(TcpCipEventArgs args)
        {
            if ((Serial)args.CnsMsg.MsgId == Serial.System_Touch_Cal_Target && m_calibWnd != null)
            {
                string[] xy = args.CnsMsg.StringValue.Split(',');
                m_calibWnd.OnNewTarget(int.Parse(xy[0]), int.Parse(xy[1]));
                return;
            }
            m_ipcServer.OnSerialSlave((Serial)args.CnsMsg.MsgId, args.CnsMsg.StringValue, m_slaveType);
        }

        private void RunOnUi(Action action)
        {
            if (m_mainWindow != null && m_mainWindow.IsHandleCreated && m_mainWindow.InvokeRequired)
            {
                m_mainWindow.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }

    /// <summary>
    /// Full-screen calibration window: shows the current target with a shrinking ring and the
    /// seconds left, or the failure message until the screen is touched.
    /// </summary>
    class CalibWnd : Form
    {
        private readonly Label m_label = new Label();
        private readonly Timer m_tickTimer = new Timer();
        private readonly Timer m_animateTimer = new Timer();
        private Point m_target = Point.Empty;
        private bool m_bHasTarget;
        private int m_iSecondsLeft = CalibDef.Timeout_Calib;
        private int m_iSpace = CalibDef.Max_Space;

        public int Status { get; private set; } = CalibDef.Calib_Stat_In_Progress;

        public CalibWnd()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            WindowState = FormWindowState.Maximized;
            TopMost = true;
            KeyPreview = true;
            BackColor = Color.White;
            DoubleBuffered = true;
            m_label.AutoSize = true;
            m_label.Location = new Point(20, 20);
            Controls.Add(m_label);
            m_label.Text = string.Format(CalibDef.Calib_Msg_In_Progress, m_iSecondsLeft);

            m_tickTimer.Interval = CalibDef.Timeout_Calib_Tick;
            m_tickTimer.Tick += OnTick;
            m_tickTimer.Start();
            m_animateTimer.Interval = CalibDef.Timer_Animate;
            m_animateTimer.Tick += OnAnimate;
            m_animateTimer.Start();

            KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) Close(); };
            MouseDown += (s, e) => { if (Status == CalibDef.Calib_Stat_Error) Close(); };
        }

        public void OnNewTarget(int iX, int iY)
        {
            Post(() =>
            {
                m_target = new Point(iX, iY);
                m_bHasTarget = true;
                m_iSpace = CalibDef.Max_Space;
                m_iSecondsLeft = CalibDef.Timeout_Calib;
                m_label.Text = string.Format(CalibDef.Calib_Msg_In_Progress, m_iSecondsLeft);
                Invalidate();
            });
        }

        public void OnCalibSucceeded()
        {
            Post(() =>
            {
                Status = CalibDef.Calib_Stat_Idle;
                Close();
            });
        }

        public void OnCalibFailed()
        {
            Post(() =>
            {
                Status = CalibDef.Calib_Stat_Error;
                m_tickTimer.Stop();
                m_animateTimer.Stop();
                m_bHasTarget = false;
                m_label.Text = CalibDef.Calib_Msg_Error;
                Invalidate();
            });
        }

        private void OnTick(object sender, EventArgs e)
        {
            m_iSecondsLeft--;
            if (m_iSecondsLeft <= 0)
            {
                OnCalibFailed();
                return;
            }
            m_label.Text = string.Format(CalibDef.Calib_Msg_In_Progress, m_iSecondsLeft);
        }

        private void OnAnimate(object sender, EventArgs e)
        {
            if (m_bHasTarget && m_iSpace > 0)
            {
                m_iSpace = Math.Max(0, m_iSpace - CalibDef.Animate_Speed);
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!m_bHasTarget)
            {
                return;
            }
            Point p = PointToClient(m_target);
            int r = CalibDef.Target_Size;
            e.Graphics.FillEllipse(Brushes.Red, p.X - r, p.Y - r, 2 * r, 2 * r);
            if (m_iSpace > 0)
            {
                e.Graphics.DrawEllipse(Pens.Black, p.X - r - m_iSpace, p.Y - r - m_iSpace, 2 * (r + m_iSpace), 2 * (r + m_iSpace));
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            m_tickTimer.Dispose();
            m_animateTimer.Dispose();
            base.OnFormClosed(e);
        }

        private void Post(Action action)
        {
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
