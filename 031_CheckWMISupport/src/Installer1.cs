using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Configuration.Install;

namespace CheckWMISupport
{
    [RunInstaller(true)]
    public class Installer1 : Installer
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        

        public Installer1()
        {
            InitializeComponent();
        }
        #region 检测WMI支持
        [DllImport("IsWMISupported.dll")]
        public static extern bool IsWMISupported();
        #endregion

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            // OpenSubKey returns null when this key is absent, so SetValue would throw and abort
            // the install. Write access is needed for SetValue.
            RegistryKey HKUInstru = Registry.LocalMachine.OpenSubKey("Software\\BRIVERIA\\BRIVERIA Watchdog Timer", true);
            //写注册表看门狗支持类型
            HKUInstru.SetValue("Model Type WMI", 5);

            //安装AsIo
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            // GetTempPath ends with a separator, so this names the asuswdt folder inside the temp
            // directory.
            startInfo.WorkingDirectory = System.IO.Path.GetTempPath() + "asuswdt";
            startInfo.FileName = "AsIoIns.exe";
            // Start neither waits for AsIoIns.exe nor checks its result, so base.Install may run
            // while it is still working.
            System.Diagnostics.Process.Start(startInfo);
            base.Install(stateSaver);
        }
        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
