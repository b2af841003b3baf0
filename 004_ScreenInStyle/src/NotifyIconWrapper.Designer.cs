using ScreenInStyleCommon.Resources.Strings;
using System;

namespace ScreenInStyle
{
    public partial class NotifyIconWrapper : System.ComponentModel.Component
    {
        private bool _isMyColorApplyEnable;

        public NotifyIconWrapper()
        {
            this.InitializeComponent();

            openToolStripMenuItem.Text = AppStrings.open;
            myColorSettingMenuItem.Text = AppStrings.myColorSettingApply;
            exitToolStripMenuItem.Text = AppStrings.exit;

            Models.Settings.MyColorSettingConfig conf = App.appController.settingController.myColorSettingConfig;
            myColorSettingMenuItem.Enabled = (conf != null && conf.isEnabled);
            _isMyColorApplyEnable = myColorSettingMenuItem.Enabled;

            object[] assemblyAttributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false);
            if (assemblyAttributes.Length > 0)
            {
                string productName = ((System.Reflection.AssemblyProductAttribute)assemblyAttributes[0]).Product;
                notifyIcon1.Text = productName;
            }
            else
            {
                App.appController.logController.logger.Error("0");
            }
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            App.appController.windowController.showMainWindow();
        }
        private void myColorSettingMenuItem_Click(object sender, EventArgs e)
        {
            App.appController.myColorSettingController.applyMyColorSettings(false);
        }
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            App.appController.ExitApp();
        }

        private void notifyIcon1_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                App.appController.windowController.showMainWindow();
            }
        }

        public void toogleMyColorSettingMenuItem(bool isEnabled)
        {
            myColorSettingMenuItem.Enabled = isEnabled;
            _isMyColorApplyEnable = isEnabled;
        }

        /// <summary>
        /// 通知を表示する
        /// </summary>
        /// <param name="title">通知のタイトル</param>
        /// <param name="text">通知の本文</param>
        public void showNoptificationMessage(string title, string text)
        {
            //通知のタイトルと本文を設定
            notifyIcon1.BalloonTipTitle = title;
            notifyIcon1.BalloonTipText = text;
            //通知を表示　（5秒間表示）
            notifyIcon1.ShowBalloonTip(5000);
        }

        private void contextMenuStrip1_Opened(object sender, EventArgs e)
        {
            if (App.appController.windowController.isSetting())
            {
                myColorSettingMenuItem.Enabled = false;
            }
            else
            {
                myColorSettingMenuItem.Enabled = _isMyColorApplyEnable;
            }
        }

        #region コンポーネント デザイナーで生成されたコード

        /// <summary> 
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem myColorSettingMenuItem;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を、破棄しない場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing) 
            {
                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotifyIconWrapper));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.myColorSettingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "Screen InStyle";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.myColorSettingMenuItem,
            this.exitToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(232, 116);
            this.contextMenuStrip1.Opened += new System.EventHandler(this.contextMenuStrip1_Opened);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(231, 28);
            this.openToolStripMenuItem.Text = "Open Screen InStyle";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // myColorSettingMenuItem
            // 
            this.myColorSettingMenuItem.Name = "myColorSettingMenuItem";
            this.myColorSettingMenuItem.Size = new System.Drawing.Size(231, 28);
            this.myColorSettingMenuItem.Text = "Apply Custom Color";
            this.myColorSettingMenuItem.Click += new System.EventHandler(this.myColorSettingMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(231, 28);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            this.contextMenuStrip1.ResumeLayout(false);
        }
        #endregion
    }
}
