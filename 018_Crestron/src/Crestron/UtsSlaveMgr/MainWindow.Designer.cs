namespace Crestron.UtsSlaveMgr
{
    partial class MainWindow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button Start_Calib;
        private System.Windows.Forms.Button DrawTarget_1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button EndOK;
        private System.Windows.Forms.Button EndError;
        private System.Windows.Forms.Button DrawThirdTarget;
        private System.Windows.Forms.Button DrawSecondTarget;
        private System.Windows.Forms.Button VolDown;
        private System.Windows.Forms.Button VolUpBtn;
        private System.Windows.Forms.Button MuteBtn;
        private System.Windows.Forms.Button Power_Off;
        private System.Windows.Forms.Button Power_On;
        private System.Windows.Forms.Button Btn_SendDigital;
        private System.Windows.Forms.Button Btn_SendAnalog;
        private System.Windows.Forms.RichTextBox DigitalJoin;
        private System.Windows.Forms.Button AppButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RichTextBox AnalogJoin;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.RichTextBox AnalogValue;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button StopDisplayTest;
        private System.Windows.Forms.Button StartDisplayTest;
        private System.Windows.Forms.Button BtnStartVideo;
        private System.Windows.Forms.Button BtnStopVideo;
        private System.Windows.Forms.ComboBox JoinTest_Source;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox JoinTest_Target;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            DisposeServers();

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Start_Calib = new System.Windows.Forms.Button();
            this.DrawTarget_1 = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.Power_On = new System.Windows.Forms.Button();
            this.Power_Off = new System.Windows.Forms.Button();
            this.VolDown = new System.Windows.Forms.Button();
            this.VolUpBtn = new System.Windows.Forms.Button();
            this.MuteBtn = new System.Windows.Forms.Button();
            this.DrawThirdTarget = new System.Windows.Forms.Button();
            this.DrawSecondTarget = new System.Windows.Forms.Button();
            this.EndError = new System.Windows.Forms.Button();
            this.EndOK = new System.Windows.Forms.Button();
            this.Btn_SendDigital = new System.Windows.Forms.Button();
            this.Btn_SendAnalog = new System.Windows.Forms.Button();
            this.DigitalJoin = new System.Windows.Forms.RichTextBox();
            this.AppButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.AnalogJoin = new System.Windows.Forms.RichTextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.AnalogValue = new System.Windows.Forms.RichTextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.JoinTest_Source = new System.Windows.Forms.ComboBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.StopDisplayTest = new System.Windows.Forms.Button();
            this.StartDisplayTest = new System.Windows.Forms.Button();
            this.BtnStartVideo = new System.Windows.Forms.Button();
            this.BtnStopVideo = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.JoinTest_Target = new System.Windows.Forms.ComboBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // Start_Calib
            // 
            this.Start_Calib.ForeColor = System.Drawing.SystemColors.WindowText;
            this.Start_Calib.Location = new System.Drawing.Point(53, 41);
            this.Start_Calib.Name = "Start_Calib";
            this.Start_Calib.Size = new System.Drawing.Size(105, 30);
            this.Start_Calib.TabIndex = 0;
            this.Start_Calib.Text = "Start Calib";
            this.Start_Calib.UseVisualStyleBackColor = true;
            this.Start_Calib.Click += new System.EventHandler( this.StartCalibration );
            // 
            // DrawTarget_1
            // 
            this.DrawTarget_1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.DrawTarget_1.Location = new System.Drawing.Point(23, 76);
            this.DrawTarget_1.Name = "DrawTarget_1";
            this.DrawTarget_1.Size = new System.Drawing.Size(105, 30);
            this.DrawTarget_1.TabIndex = 1;
            this.DrawTarget_1.Text = "Draw 1st Target";
            this.DrawTarget_1.UseVisualStyleBackColor = true;
            this.DrawTarget_1.Click += new System.EventHandler( this.DrawTarget1 );
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add( this.Power_On );
            this.groupBox1.Controls.Add( this.Power_Off );
            this.groupBox1.Controls.Add( this.VolDown );
            this.groupBox1.Controls.Add( this.VolUpBtn );
            this.groupBox1.Controls.Add( this.MuteBtn );
            this.groupBox1.Controls.Add( this.DrawThirdTarget );
            this.groupBox1.Controls.Add( this.DrawSecondTarget );
            this.groupBox1.Controls.Add( this.EndError );
            this.groupBox1.Controls.Add( this.EndOK );
            this.groupBox1.Controls.Add( this.DrawTarget_1 );
            this.groupBox1.Location = new System.Drawing.Point(30, 17);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(159, 507);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "TSV Calibration";
            // 
            // Power_On
            // 
            this.Power_On.ForeColor = System.Drawing.SystemColors.WindowText;
            this.Power_On.Location = new System.Drawing.Point(23, 463);
            this.Power_On.Name = "Power_On";
            this.Power_On.Size = new System.Drawing.Size(105, 30);
            this.Power_On.TabIndex = 11;
            this.Power_On.Text = "Power On";
            this.Power_On.UseVisualStyleBackColor = true;
            this.Power_On.Click += new System.EventHandler( this.Power_On_Click );
            // 
            // Power_Off
            // 
            this.Power_Off.ForeColor = System.Drawing.SystemColors.WindowText;
            this.Power_Off.Location = new System.Drawing.Point(23, 427);
            this.Power_Off.Name = "Power_Off";
            this.Power_Off.Size = new System.Drawing.Size(105, 30);
            this.Power_Off.TabIndex = 10;
            this.Power_Off.Text = "Power Off";
            this.Power_Off.UseVisualStyleBackColor = true;
            this.Power_Off.Click += new System.EventHandler( this.Power_Off_Click );
            // 
            // VolDown
            // 
            this.VolDown.ForeColor = System.Drawing.SystemColors.WindowText;
            this.VolDown.Location = new System.Drawing.Point(23, 368);
            this.VolDown.Name = "VolDown";
            this.VolDown.Size = new System.Drawing.Size(105, 30);
            this.VolDown.TabIndex = 9;
            this.VolDown.Text = "Vol Down";
            this.VolDown.UseVisualStyleBackColor = true;
            this.VolDown.MouseDown += new System.Windows.Forms.MouseEventHandler( this.OnMouseDownVolDown );
            this.VolDown.MouseUp += new System.Windows.Forms.MouseEventHandler( this.OnMouseUpVolDown );
            // 
            // VolUpBtn
            // 
            this.VolUpBtn.ForeColor = System.Drawing.SystemColors.WindowText;
            this.VolUpBtn.Location = new System.Drawing.Point(23, 332);
            this.VolUpBtn.Name = "VolUpBtn";
            this.VolUpBtn.Size = new System.Drawing.Size(105, 30);
            this.VolUpBtn.TabIndex = 8;
            this.VolUpBtn.Text = "Vol Up";
            this.VolUpBtn.UseVisualStyleBackColor = true;
            this.VolUpBtn.MouseDown += new System.Windows.Forms.MouseEventHandler( this.OnMouseDownVolUp );
            this.VolUpBtn.MouseUp += new System.Windows.Forms.MouseEventHandler( this.OnMouseUpVolUp );
            // 
            // MuteBtn
            // 
            this.MuteBtn.ForeColor = System.Drawing.SystemColors.WindowText;
            this.MuteBtn.Location = new System.Drawing.Point(23, 296);
            this.MuteBtn.Name = "MuteBtn";
            this.MuteBtn.Size = new System.Drawing.Size(105, 30);
            this.MuteBtn.TabIndex = 7;
            this.MuteBtn.Text = "Mute";
            this.MuteBtn.UseVisualStyleBackColor = true;
            this.MuteBtn.MouseDown += new System.Windows.Forms.MouseEventHandler( this.OnMouseDownMute );
            this.MuteBtn.MouseUp += new System.Windows.Forms.MouseEventHandler( this.OnMouseUpMute );
            // 
            // DrawThirdTarget
            // 
            this.DrawThirdTarget.ForeColor = System.Drawing.SystemColors.WindowText;
            this.DrawThirdTarget.Location = new System.Drawing.Point(23, 148);
            this.DrawThirdTarget.Name = "DrawThirdTarget";
            this.DrawThirdTarget.Size = new System.Drawing.Size(105, 30);
            this.DrawThirdTarget.TabIndex = 6;
            this.DrawThirdTarget.Text = "Draw 3rd Target";
            this.DrawThirdTarget.UseVisualStyleBackColor = true;
            this.DrawThirdTarget.Click += new System.EventHandler( this.DrawThirdTarget_Click );
            // 
            // DrawSecondTarget
            // 
            this.DrawSecondTarget.ForeColor = System.Drawing.SystemColors.WindowText;
            this.DrawSecondTarget.Location = new System.Drawing.Point(23, 112);
            this.DrawSecondTarget.Name = "DrawSecondTarget";
            this.DrawSecondTarget.Size = new System.Drawing.Size(105, 30);
            this.DrawSecondTarget.TabIndex = 5;
            this.DrawSecondTarget.Text = "Draw2nd Target";
            this.DrawSecondTarget.UseVisualStyleBackColor = true;
            this.DrawSecondTarget.Click += new System.EventHandler( this.DrawSecondTarget_Click );
            // 
            // EndError
            // 
            this.EndError.ForeColor = System.Drawing.SystemColors.WindowText;
            this.EndError.Location = new System.Drawing.Point(23, 235);
            this.EndError.Name = "EndError";
            this.EndError.Size = new System.Drawing.Size(105, 30);
            this.EndError.TabIndex = 4;
            this.EndError.Text = "End Error";
            this.EndError.UseVisualStyleBackColor = true;
            this.EndError.Click += new System.EventHandler( this.EndError_Click );
            // 
            // EndOK
            // 
            this.EndOK.ForeColor = System.Drawing.SystemColors.WindowText;
            this.EndOK.Location = new System.Drawing.Point(23, 199);
            this.EndOK.Name = "EndOK";
            this.EndOK.Size = new System.Drawing.Size(105, 30);
            this.EndOK.TabIndex = 3;
            this.EndOK.Text = "End OK";
            this.EndOK.UseVisualStyleBackColor = true;
            this.EndOK.Click += new System.EventHandler( this.EndOK_Click );
            // 
            // Btn_SendDigital
            // 
            this.Btn_SendDigital.ForeColor = System.Drawing.SystemColors.WindowText;
            this.Btn_SendDigital.Location = new System.Drawing.Point(15, 99);
            this.Btn_SendDigital.Name = "Btn_SendDigital";
            this.Btn_SendDigital.Size = new System.Drawing.Size(105, 30);
            this.Btn_SendDigital.TabIndex = 12;
            this.Btn_SendDigital.Text = "SendDigital";
            this.Btn_SendDigital.UseVisualStyleBackColor = true;
            this.Btn_SendDigital.Click += new System.EventHandler( this.Btn_SendDigital_Click );
            // 
            // Btn_SendAnalog
            // 
            this.Btn_SendAnalog.ForeColor = System.Drawing.SystemColors.WindowText;
            this.Btn_SendAnalog.Location = new System.Drawing.Point(15, 135);
            this.Btn_SendAnalog.Name = "Btn_SendAnalog";
            this.Btn_SendAnalog.Size = new System.Drawing.Size(105, 30);
            this.Btn_SendAnalog.TabIndex = 13;
            this.Btn_SendAnalog.Text = "SendAnalog";
            this.Btn_SendAnalog.UseVisualStyleBackColor = true;
            this.Btn_SendAnalog.Click += new System.EventHandler( this.Btn_SendAnalog_Click );
            // 
            // DigitalJoin
            // 
            this.DigitalJoin.Location = new System.Drawing.Point(171, 110);
            this.DigitalJoin.Name = "DigitalJoin";
            this.DigitalJoin.Size = new System.Drawing.Size(55, 19);
            this.DigitalJoin.TabIndex = 14;
            this.DigitalJoin.Text = "";
            // 
            // AppButton
            // 
            this.AppButton.ForeColor = System.Drawing.SystemColors.InfoText;
            this.AppButton.Location = new System.Drawing.Point(15, 236);
            this.AppButton.Name = "AppButton";
            this.AppButton.Size = new System.Drawing.Size(105, 37);
            this.AppButton.TabIndex = 15;
            this.AppButton.Text = "App Button";
            this.AppButton.UseVisualStyleBackColor = true;
            this.AppButton.Click += new System.EventHandler( this.AppButton_Click );
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.SystemColors.MenuText;
            this.label1.Location = new System.Drawing.Point(139, 116);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 13);
            this.label1.TabIndex = 16;
            this.label1.Text = "Join:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.SystemColors.MenuText;
            this.label2.Location = new System.Drawing.Point(138, 149);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 13);
            this.label2.TabIndex = 18;
            this.label2.Text = "Join:";
            // 
            // AnalogJoin
            // 
            this.AnalogJoin.DetectUrls = false;
            this.AnalogJoin.Location = new System.Drawing.Point(170, 143);
            this.AnalogJoin.Name = "AnalogJoin";
            this.AnalogJoin.Size = new System.Drawing.Size(56, 19);
            this.AnalogJoin.TabIndex = 17;
            this.AnalogJoin.Text = "";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.SystemColors.MenuText;
            this.label3.Location = new System.Drawing.Point(256, 147);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(59, 13);
            this.label3.TabIndex = 20;
            this.label3.Text = "Join Value:";
            // 
            // AnalogValue
            // 
            this.AnalogValue.Location = new System.Drawing.Point(321, 143);
            this.AnalogValue.Name = "AnalogValue";
            this.AnalogValue.Size = new System.Drawing.Size(56, 19);
            this.AnalogValue.TabIndex = 19;
            this.AnalogValue.Text = "";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add( this.JoinTest_Target );
            this.groupBox2.Controls.Add( this.label6 );
            this.groupBox2.Controls.Add( this.label5 );
            this.groupBox2.Controls.Add( this.JoinTest_Source );
            this.groupBox2.Controls.Add( this.label3 );
            this.groupBox2.Controls.Add( this.AnalogValue );
            this.groupBox2.Controls.Add( this.label2 );
            this.groupBox2.Controls.Add( this.AnalogJoin );
            this.groupBox2.Controls.Add( this.label1 );
            this.groupBox2.Controls.Add( this.AppButton );
            this.groupBox2.Controls.Add( this.DigitalJoin );
            this.groupBox2.Controls.Add( this.Btn_SendAnalog );
            this.groupBox2.Controls.Add( this.Btn_SendDigital );
            this.groupBox2.Location = new System.Drawing.Point(207, 185);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(399, 293);
            this.groupBox2.TabIndex = 21;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Join Test";
            // 
            // JoinTest_Source
            // 
            this.JoinTest_Source.FormattingEnabled = true;
            this.JoinTest_Source.Location = new System.Drawing.Point(81, 28);
            this.JoinTest_Source.Name = "JoinTest_Source";
            this.JoinTest_Source.Size = new System.Drawing.Size(211, 21);
            this.JoinTest_Source.TabIndex = 21;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add( this.StopDisplayTest );
            this.groupBox3.Controls.Add( this.StartDisplayTest );
            this.groupBox3.Location = new System.Drawing.Point(208, 17);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(398, 142);
            this.groupBox3.TabIndex = 22;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Display Dropout Test";
            // 
            // StopDisplayTest
            // 
            this.StopDisplayTest.ForeColor = System.Drawing.SystemColors.MenuText;
            this.StopDisplayTest.Location = new System.Drawing.Point(27, 79);
            this.StopDisplayTest.Name = "StopDisplayTest";
            this.StopDisplayTest.Size = new System.Drawing.Size(160, 27);
            this.StopDisplayTest.TabIndex = 1;
            this.StopDisplayTest.Text = "Stop Test";
            this.StopDisplayTest.UseVisualStyleBackColor = true;
            this.StopDisplayTest.Click += new System.EventHandler( this.StopDisplayTest_Click );
            // 
            // StartDisplayTest
            // 
            this.StartDisplayTest.ForeColor = System.Drawing.SystemColors.MenuText;
            this.StartDisplayTest.Location = new System.Drawing.Point(27, 37);
            this.StartDisplayTest.Name = "StartDisplayTest";
            this.StartDisplayTest.Size = new System.Drawing.Size(160, 27);
            this.StartDisplayTest.TabIndex = 0;
            this.StartDisplayTest.Text = "Start Test";
            this.StartDisplayTest.UseVisualStyleBackColor = true;
            this.StartDisplayTest.Click += new System.EventHandler( this.StartDisplayTest_Click );
            // 
            // BtnStartVideo
            // 
            this.BtnStartVideo.Location = new System.Drawing.Point(662, 313);
            this.BtnStartVideo.Name = "BtnStartVideo";
            this.BtnStartVideo.Size = new System.Drawing.Size(93, 23);
            this.BtnStartVideo.TabIndex = 23;
            this.BtnStartVideo.Text = "Start Video";
            this.BtnStartVideo.UseVisualStyleBackColor = true;
            this.BtnStartVideo.Click += new System.EventHandler( this.BtnStartVideo_Click );
            // 
            // BtnStopVideo
            // 
            this.BtnStopVideo.Location = new System.Drawing.Point(662, 349);
            this.BtnStopVideo.Name = "BtnStopVideo";
            this.BtnStopVideo.Size = new System.Drawing.Size(93, 23);
            this.BtnStopVideo.TabIndex = 24;
            this.BtnStopVideo.Text = "Stop Video";
            this.BtnStopVideo.UseVisualStyleBackColor = true;
            this.BtnStopVideo.Click += new System.EventHandler( this.BtnStopVideo_Click_1 );
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(662, 185);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(35, 13);
            this.label4.TabIndex = 25;
            this.label4.Text = "label4";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.ForeColor = System.Drawing.SystemColors.MenuText;
            this.label5.Location = new System.Drawing.Point(19, 33);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(44, 13);
            this.label5.TabIndex = 22;
            this.label5.Text = "Source:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.ForeColor = System.Drawing.SystemColors.MenuText;
            this.label6.Location = new System.Drawing.Point(17, 66);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(41, 13);
            this.label6.TabIndex = 23;
            this.label6.Text = "Target:";
            // 
            // JoinTest_Target
            // 
            this.JoinTest_Target.FormattingEnabled = true;
            this.JoinTest_Target.Location = new System.Drawing.Point(81, 63);
            this.JoinTest_Target.Name = "JoinTest_Target";
            this.JoinTest_Target.Size = new System.Drawing.Size(211, 21);
            this.JoinTest_Target.TabIndex = 24;
            // 
            // MainWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(840, 562);
            this.Controls.Add( this.label4 );
            this.Controls.Add( this.BtnStopVideo );
            this.Controls.Add( this.BtnStartVideo );
            this.Controls.Add( this.groupBox3 );
            this.Controls.Add( this.groupBox2 );
            this.Controls.Add( this.Start_Calib );
            this.Controls.Add( this.groupBox1 );
            this.ForeColor = System.Drawing.SystemColors.Window;
            this.MaximizeBox = false;
            this.Name = "MainWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "UtsSlaveManager";
            this.TopMost = true;
            this.Load += new System.EventHandler( this.OnLoad );
            this.groupBox1.ResumeLayout( false );
            this.groupBox2.ResumeLayout( false );
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout( false );
            this.ResumeLayout( false );
            this.PerformLayout();

        }



        #endregion
    }
}
