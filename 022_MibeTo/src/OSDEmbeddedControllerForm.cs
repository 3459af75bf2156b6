/*
 * Shows a full-screen, topmost, borderless prompt in which only a centered panel is visible,
 * asking whether to disable the built-in controller. One button writes "0" to a registry value
 * through the named pipe client, and the other only closes the form. Input comes from the mouse or
 * from the first XInput gamepad: the D-pad moves a one-pixel border between the two buttons, and
 * the A button clicks the focused one. A 30-second timer closes the form if nothing happens, and
 * each D-pad press restarts it. A WMI watcher on a registry value named CurrentTheme restyles the
 * panel for dark or light themes while the form is open, and every close path goes through
 * FormClose, which stops the gamepad simulator before closing and disposing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using SharpDX.XInput;
using NamedPipeClientLib;



namespace MibeTo
{
    /// <summary>
    /// Keyboard input is consumed by ProcessCmdKey and the KeyDown handler, so the buttons are
    /// meant to be driven by the mouse or the gamepad.
    /// </summary>
    public class OSDEmbeddedControllerForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Container that owns the auto-close timer; it is disposed in Dispose(bool).
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Created in the Load handler for user index one; its ButtonDown event drives focus and
        /// clicks, and FormClose stops it.
        /// </summary>
        private XInputEventSimulator _simulator;

        private System.Windows.Forms.Panel panelEmbeddedControllerForm;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.Button btnDisable;
        private System.Windows.Forms.Button btnKeepEnable;
        /// <summary>
        /// Enabled in the designer with a 30000 ms interval, so it starts counting from
        /// InitializeComponent; the D-pad cases restart it by calling Stop and then setting Enabled
        /// to true.
        /// </summary>
        private System.Windows.Forms.Timer timerAutoClose;

        /// <summary>
        /// Stays null until MonitorRegistryCurrentTheme creates it, and that null check keeps a
        /// second watcher from being made.
        /// </summary>
        private System.Management.ManagementEventWatcher Reg_CurrentTheme_Watcher = null;

        /// <summary>
        /// The theme watcher starts right after the controls exist, so a theme change can restyle
        /// them even before Load runs.
        /// </summary>
        public OSDEmbeddedControllerForm()
        {
            this.InitializeComponent();
            this.MonitorRegistryCurrentTheme();
        }

        /// <summary>
        /// Sizes everything as fractions of the panel, so the layout follows whatever
        /// OSDEmbeddedControllerToast.width and height hold; an exception is logged and leaves the
        /// layout as far as it got.
        /// </summary>
        private void InitializeControlsAndPosition()
        {
            try
            {
                // Painting the form gray and making gray the transparency key leaves only the
                // panel visible on the maximized window.
                this.BackColor = System.Drawing.Color.Gray;
                TransparencyKey = this.BackColor;

                this.panelEmbeddedControllerForm.Width = OSDEmbeddedControllerToast.width;
                this.panelEmbeddedControllerForm.Height = OSDEmbeddedControllerToast.height;
                // Centers the panel using the form's Width and Height as they are when this runs.
                this.panelEmbeddedControllerForm.Top = (this.Height - this.panelEmbeddedControllerForm.Height) / 2;
                this.panelEmbeddedControllerForm.Left = (this.Width - this.panelEmbeddedControllerForm.Width) / 2;

                // Both buttons sit at 75% of the panel height and are 20% tall, so they end at
                // 95%. For a panel 800 wide, Disable gets Left 100 and Width 260.
                this.btnDisable.Left = (int)(this.panelEmbeddedControllerForm.Width * 0.125f);
                this.btnDisable.Top = (int)(this.panelEmbeddedControllerForm.Height * 0.75f);
                this.btnDisable.Width = (int)(this.panelEmbeddedControllerForm.Width * 0.325f);
                this.btnDisable.Height = (int)(this.panelEmbeddedControllerForm.Height * 0.2f);
                this.btnDisable.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                this.btnDisable.FlatAppearance.BorderSize = 0;
                this.btnDisable.FlatAppearance.BorderColor = System.Drawing.Color.Red;
                this.btnDisable.Font = new System.Drawing.Font("Segoe UI Semibold", 13F, System.Drawing.FontStyle.Bold);
                this.btnDisable.Text = MibeTo.sKeepDisable;
                this.btnDisable.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

                // Keep Enable starts 10% of the panel width after Disable. With 800 that is 100 +
                // 260 + 80 = 440, so it ends at 700 and leaves the same 100-pixel margin on the
                // right as on the left.
                this.btnKeepEnable.Left = btnDisable.Left + btnDisable.Width + (int)(this.panelEmbeddedControllerForm.Width * 0.1f);
                this.btnKeepEnable.Top = btnDisable.Top;
                this.btnKeepEnable.Width = btnDisable.Width;
                this.btnKeepEnable.Height = btnDisable.Height;
                this.btnKeepEnable.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                this.btnKeepEnable.FlatAppearance.BorderSize = 0;
                this.btnKeepEnable.FlatAppearance.BorderColor = System.Drawing.Color.Red;
                this.btnKeepEnable.Font = new System.Drawing.Font("Segoe UI Semibold", 13F, System.Drawing.FontStyle.Bold);
                this.btnKeepEnable.Text = MibeTo.sKeepEnabled;
                this.btnKeepEnable.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

                this.lblDescription.BackColor = System.Drawing.Color.Transparent;
                this.lblDescription.AutoSize = false;
                // The label takes 84% of the panel width and is centered with 8% on each side; for
                // a width of 800 it is 672 wide at Left 64.
                this.lblDescription.Width = (int)(this.panelEmbeddedControllerForm.Width * 0.84f);
                this.lblDescription.Left = (this.panelEmbeddedControllerForm.Width - this.lblDescription.Width) / 2;
                this.lblDescription.Top = (int)(this.panelEmbeddedControllerForm.Height * 0.25f);
                this.lblDescription.Font = new System.Drawing.Font("Segoe UI Semibold", 13F, System.Drawing.FontStyle.Bold);
                this.lblDescription.Text = MibeTo.sDisableBuiltInController;
                // The height is three times the height TextRenderer measures for the text with no
                // width limit, which gives room for about three lines at this font.
                lblDescription.Height = System.Windows.Forms.TextRenderer.MeasureText(this.lblDescription.Text, this.lblDescription.Font).Height * 3;
                this.lblDescription.TextAlign = System.Drawing.ContentAlignment.TopLeft;

                // The same styling appears in Reg_CurrentTheme_Watcher_EventArrived; any theme
                // other than Dark gets the light images and black text.
                if (SkinThemeChange.GetSkinTheme() == SkinThemeChange.SkinTheme.Dark)
                {
                    this.panelEmbeddedControllerForm.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.embeddedcontrollertoast;
                    this.panelEmbeddedControllerForm.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
                    this.lblDescription.ForeColor = System.Drawing.Color.White;
                    this.btnDisable.ForeColor = System.Drawing.Color.White;
                    this.btnDisable.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.btn_normal;
                    this.btnKeepEnable.ForeColor = System.Drawing.Color.White;
                    this.btnKeepEnable.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.btn_normal;
                }
                else
                {
                    this.panelEmbeddedControllerForm.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.embeddedcontrollertoast_light;
                    this.panelEmbeddedControllerForm.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
                    this.lblDescription.ForeColor = System.Drawing.Color.Black;
                    this.btnDisable.ForeColor = System.Drawing.Color.Black;
                    this.btnDisable.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.btn_normal_light;
                    this.btnKeepEnable.ForeColor = System.Drawing.Color.Black;
                    this.btnKeepEnable.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.btn_normal_light;
                }
            }
            catch (Exception ex)
            {
                MibeTo.WriteLog($"Error initializing controls: {ex.Message}");
            }
        }


        /// <summary>
        /// Writes "0" through the named pipe client to the value named by OSDMain under the
        /// ControlMode key in HKEY_LOCAL_MACHINE, then closes the form.
        /// </summary>
        private void btnDisable_Click(object sender, EventArgs e)
        {
            NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.LOCAL_MACHINE,
                                                OSDMain.str_reg_ControlMode_,
                                                OSDMain.str_reg_EnableEmbeddedControllerToast_Value,
                                                "0");

            FormClose();
        }

        /// <summary>
        /// Mouse leave restores the theme's normal image, which MouseHover had swapped for the
        /// pressed one.
        /// </summary>
        private void btnDisable_MouseLeave(object sender, System.EventArgs e)
        {
            if (SkinThemeChange.GetSkinTheme() == SkinThemeChange.SkinTheme.Dark)
            {
                this.btnDisable.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.btn_normal;
            }
            else
            {
                this.btnDisable.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.btn_normal_light;
            }
        }

        /// <summary>
        /// Leaves the setting as it is: nothing is written, and the form only closes.
        /// </summary>
        private void btnKeepEnable_Click(object sender, EventArgs e)
        {
            FormClose();
        }

        private void btnKeepEnable_MouseLeave(object sender, System.EventArgs e)
        {
            if (SkinThemeChange.GetSkinTheme() == SkinThemeChange.SkinTheme.Dark)
            {
                this.btnKeepEnable.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.btn_normal;
            }
            else
            {
                this.btnKeepEnable.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.btn_normal_light;
            }
        }

        /// <summary>
        /// Hovering shows the theme's pressed image; the matching MouseLeave handler restores the
        /// normal one.
        /// </summary>
        private void btnDisable_MouseHover(object sender, System.EventArgs e)
        {
            if (SkinThemeChange.GetSkinTheme() == SkinThemeChange.SkinTheme.Dark)
            {
                this.btnDisable.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.btn_press;
            }
            else
            {
                this.btnDisable.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.btn_press_light;
            }
        }

        private void btnKeepEnable_MouseHover(object sender, System.EventArgs e)
        {
            if (SkinThemeChange.GetSkinTheme() == SkinThemeChange.SkinTheme.Dark)
            {
                this.btnKeepEnable.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.btn_press;
            }
            else
            {
                this.btnKeepEnable.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.btn_press_light;
            }

        }

        /// <summary>
        /// Subscribes to the gamepad simulator and lays out the controls. It then makes Keep Enable
        /// the focused, bordered default, so an A press with no D-pad input keeps the setting.
        /// </summary>
        private void OSDEmbeddedControllerForm_Load(object sender, System.EventArgs e)
        {
            _simulator = new XInputEventSimulator(UserIndex.One);

            if (_simulator != null)
            {
                _simulator.ButtonDown += OnSimulatorButtonDown;
                _simulator.ButtonUp += OnSimulatorButtonUp;
                _simulator.DirectionChanged += OnSimulatorDirectionChanged;
            }
            
            InitializeControlsAndPosition();

            btnKeepEnable.Focus();
            btnKeepEnable.FlatAppearance.BorderSize = 1;
            btnDisable.FlatAppearance.BorderSize = 0;

            // Brings the window forward so that it holds focus and activation.
            this.Focus();
            this.Activate();            
        }

        /// <summary>
        /// Fires after 30 seconds with no D-pad press and closes the form the same way Keep Enable
        /// does, without touching the registry.
        /// </summary>
        private void timerAutoClose_Tick(object sender, EventArgs e)
        {
            FormClose();
        }

        /// <summary>
        /// Shared by both buttons and the timer. The simulator is stopped before Close and Dispose,
        /// and the null-conditional call skips it if Load never created one. Errors are logged
        /// instead of thrown.
        /// </summary>
        private void FormClose()
        {
            try
            {
                _simulator?.Stop();

                this.Close();
                this.Dispose();
            }
            catch (Exception ex)
            {
                MibeTo.WriteLog($"FormClose exception: {ex.ToString()}");
            }
        }
        /// <summary>
        /// Compares the whole flags value with single buttons, so a report of two buttons together,
        /// such as DPadLeft plus A, matches no case and is only logged.
        /// </summary>
        private void OnSimulatorButtonDown(GamepadButtonFlags buttons)
        {
            MibeTo.WriteLog($"press : {buttons.ToString()}");
            switch (buttons)
            {
                // Restarts the 30-second timer and moves focus and the one-pixel border to
                // Disable; DPadRight does the mirror image for Keep Enable.
                case GamepadButtonFlags.DPadLeft:
                    timerAutoClose.Stop();
                    timerAutoClose.Enabled = true;
                    MibeTo.WriteLog("OnSimulatorButtonDown: Left key released");
                    btnDisable.Focus();
                    btnDisable.FlatAppearance.BorderSize = 1;
                    btnKeepEnable.FlatAppearance.BorderSize = 0;
                    break;

                case GamepadButtonFlags.DPadRight:
                    timerAutoClose.Stop();
                    timerAutoClose.Enabled = true;
                    MibeTo.WriteLog("OSDEmbeddedControllerForm: Right key released");
                    btnKeepEnable.Focus();
                    btnDisable.FlatAppearance.BorderSize = 0;
                    btnKeepEnable.FlatAppearance.BorderSize = 1;
                    break;
                    
                // Clicks whichever button has focus, which runs its Click handler; if neither has
                // focus, A does nothing.
                case GamepadButtonFlags.A:
                    if (btnDisable.Focused)
                    {
                        btnDisable.PerformClick();
                    }
                    else if (btnKeepEnable.Focused)
                    {
                        btnKeepEnable.PerformClick();
                    }
                break;
            }
        }
        /// <summary>
        /// Button releases and direction changes are only logged.
        /// </summary>
        private void OnSimulatorButtonUp(GamepadButtonFlags buttons)
        {
            MibeTo.WriteLog($"release : {buttons.ToString()}");
        }

        private void OnSimulatorDirectionChanged(string direction)
        {
            MibeTo.WriteLog($"direction : {direction}");
        }

        /// <summary>
        /// When another window takes activation, focus moves to the label and both borders are
        /// cleared, so no button appears selected.
        /// </summary>
        private void OSDEmbeddedControllerForm_Deactivate(object sender, System.EventArgs e)
        {
            this.lblDescription.Focus();
            btnDisable.FlatAppearance.BorderSize = 0;
            btnKeepEnable.FlatAppearance.BorderSize = 0;

        }

        /// <summary>
        /// Each reactivation resets the selection to Keep Enable, which discards any choice made
        /// with the D-pad earlier.
        /// </summary>
        private void OSDEmbeddedControllerForm_Activated(object sender, System.EventArgs e)
        {
            btnDisable.FlatAppearance.BorderSize = 0;
            btnKeepEnable.Focus();
            btnKeepEnable.FlatAppearance.BorderSize = 1;
        }

        /// <summary>
        /// KeyPreview is set in the designer, so the form sees key presses first and suppresses
        /// them here.
        /// </summary>
        private void OSDEmbeddedControllerForm_KeyDown(object sender, KeyEventArgs e)
        {
            e.SuppressKeyPress = true;
        }

        /// <summary>
        /// Reports every command key as handled, so keys such as the arrows, Tab or Enter do not
        /// reach the buttons.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            return true;
        }

        /// <summary>
        /// Subscribes once to the WMI RegistryValueChangeEvent for the CurrentTheme value under a
        /// fixed key in HKEY_LOCAL_MACHINE. If this fails, the error is logged and the form keeps
        /// the theme chosen at Load.
        /// </summary>
        public void MonitorRegistryCurrentTheme()
        {
            try
            {
                string regPath = @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M";
                MibeTo.WriteLog($"OSDEmbeddedControllerForm : MonitorRegistryCurrentTheme");

                if (Reg_CurrentTheme_Watcher == null)
                {
                    // WQL string literals need backslashes doubled, so each backslash in the key
                    // path becomes two; for example, a\b becomes a\\b.
                    Reg_CurrentTheme_Watcher = new System.Management.ManagementEventWatcher(
                    new System.Management.WqlEventQuery($"SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE' " +
                    $"AND KeyPath = '{regPath.Replace("\\", "\\\\")}' AND ValueName = 'CurrentTheme'"));

                    Reg_CurrentTheme_Watcher.EventArrived += new
                    System.Management.EventArrivedEventHandler(Reg_CurrentTheme_Watcher_EventArrived);
                    Reg_CurrentTheme_Watcher.Start();
                }
            }
            catch(Exception ex)
            {
                MibeTo.WriteLog($"MonitorRegistryCurrentTheme exception : {ex.ToString()}");
            }
        }

        /// <summary>
        /// Re-reads the theme from SkinThemeChange instead of the event data and repeats the
        /// styling from InitializeControlsAndPosition; any exception is logged.
        /// </summary>
        private void Reg_CurrentTheme_Watcher_EventArrived(object sender, System.Management.EventArrivedEventArgs e)
        {
            MibeTo.WriteLog("Enter Reg_CurrentTheme_Watcher_EventArrived");
            try
            {
                if (SkinThemeChange.GetSkinTheme() == SkinThemeChange.SkinTheme.Dark)
                {
                    this.panelEmbeddedControllerForm.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.embeddedcontrollertoast;
                    this.panelEmbeddedControllerForm.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
                    this.lblDescription.ForeColor = System.Drawing.Color.White;
                    this.btnDisable.ForeColor = System.Drawing.Color.White;
                    this.btnDisable.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.btn_normal;
                    this.btnKeepEnable.ForeColor = System.Drawing.Color.White;
                    this.btnKeepEnable.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.btn_normal;
                }
                else
                {
                    this.panelEmbeddedControllerForm.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.embeddedcontrollertoast_light;
                    this.panelEmbeddedControllerForm.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
                    this.lblDescription.ForeColor = System.Drawing.Color.Black;
                    this.btnDisable.ForeColor = System.Drawing.Color.Black;
                    this.btnDisable.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.btn_normal_light;
                    this.btnKeepEnable.ForeColor = System.Drawing.Color.Black;
                    this.btnKeepEnable.BackgroundImage = PELRAVELCenter_OSD.Properties.Resources.btn_normal_light;

                }
            }
            catch(Exception ex)
            {
                MibeTo.WriteLog($"Reg_CurrentTheme_Watcher_EventArrived exception : {ex.ToString()}");
            }
        }

        /// <summary>
        /// Builds a log line tagged with the player number when playerIndex is above zero, and with
        /// a system tag when it is zero or negative.
        /// </summary>
        private void MGamePadListener_OnDebugMessage(int playerIndex, string message)
        {
            string log;
            if (playerIndex > 0)
            {
                log = string.Format("GamePadListener : [手把 #{0}] {1}", playerIndex, message);
            }
            else
            {
                log = "GamePadListener : [系統] " + message;
            }

            MibeTo.WriteLog($"MGamePadListener_OnDebugMessage : {log}");
        }

        /// <summary>
        /// Disposing the components container also disposes the auto-close timer it owns.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup. The positions and sizes set here are overwritten by
        /// InitializeControlsAndPosition at Load, while the timer settings, event wiring,
        /// KeyPreview, TopMost and the maximized borderless state stay in force.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timerAutoClose = new System.Windows.Forms.Timer(this.components);
            this.panelEmbeddedControllerForm = new System.Windows.Forms.Panel();
            this.btnKeepEnable = new System.Windows.Forms.Button();
            this.btnDisable = new System.Windows.Forms.Button();
            this.lblDescription = new System.Windows.Forms.Label();
            this.panelEmbeddedControllerForm.SuspendLayout();
            this.SuspendLayout();
            //
            // timerAutoClose
            //
            this.timerAutoClose.Enabled = true;
            this.timerAutoClose.Interval = 30000;
            this.timerAutoClose.Tick += new System.EventHandler(this.timerAutoClose_Tick);
            //
            // panelEmbeddedControllerForm
            //
            this.panelEmbeddedControllerForm.Controls.Add(this.btnKeepEnable);
            this.panelEmbeddedControllerForm.Controls.Add(this.btnDisable);
            this.panelEmbeddedControllerForm.Controls.Add(this.lblDescription);
            this.panelEmbeddedControllerForm.Location = new System.Drawing.Point(227, 61);
            this.panelEmbeddedControllerForm.Name = "panelEmbeddedControllerForm";
            this.panelEmbeddedControllerForm.Size = new System.Drawing.Size(664, 291);
            this.panelEmbeddedControllerForm.TabIndex = 3;
            //
            // btnKeepEnable
            //
            this.btnKeepEnable.FlatAppearance.BorderSize = 0;
            this.btnKeepEnable.Location = new System.Drawing.Point(368, 163);
            this.btnKeepEnable.Name = "btnKeepEnable";
            this.btnKeepEnable.Size = new System.Drawing.Size(293, 112);
            this.btnKeepEnable.TabIndex = 5;
            this.btnKeepEnable.TabStop = false;
            this.btnKeepEnable.Text = "disable";
            this.btnKeepEnable.UseVisualStyleBackColor = true;
            this.btnKeepEnable.Click += new System.EventHandler(this.btnKeepEnable_Click);
            this.btnKeepEnable.MouseLeave += new System.EventHandler(this.btnKeepEnable_MouseLeave);
            this.btnKeepEnable.MouseHover += new System.EventHandler(this.btnKeepEnable_MouseHover);
            //
            // btnDisable
            //
            this.btnDisable.FlatAppearance.BorderSize = 0;
            this.btnDisable.Location = new System.Drawing.Point(36, 148);
            this.btnDisable.Name = "btnDisable";
            this.btnDisable.Size = new System.Drawing.Size(293, 112);
            this.btnDisable.TabIndex = 4;
            this.btnDisable.TabStop = false;
            this.btnDisable.Text = "disable";
            this.btnDisable.UseVisualStyleBackColor = true;
            this.btnDisable.Click += new System.EventHandler(this.btnDisable_Click);
            this.btnDisable.MouseLeave += new System.EventHandler(this.btnDisable_MouseLeave);
            this.btnDisable.MouseHover += new System.EventHandler(this.btnDisable_MouseHover);
            //
            // lblDescription
            //
            this.lblDescription.Location = new System.Drawing.Point(75, 40);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(125, 29);
            this.lblDescription.TabIndex = 3;
            this.lblDescription.Text = "label1";
            //
            // OSDEmbeddedControllerForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.WindowFrame;
            this.ClientSize = new System.Drawing.Size(1576, 800);
            this.ControlBox = false;
            this.Controls.Add(this.panelEmbeddedControllerForm);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OSDEmbeddedControllerForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Activated += new System.EventHandler(this.OSDEmbeddedControllerForm_Activated);
            this.Deactivate += new System.EventHandler(this.OSDEmbeddedControllerForm_Deactivate);
            this.Load += new System.EventHandler(this.OSDEmbeddedControllerForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OSDEmbeddedControllerForm_KeyDown);
            this.panelEmbeddedControllerForm.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
