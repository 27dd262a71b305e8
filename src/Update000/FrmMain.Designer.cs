namespace 升级程序
{
    partial class FrmMain
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.PBar = new System.Windows.Forms.ProgressBar();
            this.BCance = new System.Windows.Forms.Button();
            this.TimRun = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // PBar
            // 
            this.PBar.Location = new System.Drawing.Point(12, 12);
            this.PBar.Name = "PBar";
            this.PBar.Size = new System.Drawing.Size(477, 27);
            this.PBar.TabIndex = 0;
            // 
            // BCance
            // 
            this.BCance.Cursor = System.Windows.Forms.Cursors.Hand;
            this.BCance.Location = new System.Drawing.Point(495, 12);
            this.BCance.Name = "BCance";
            this.BCance.Size = new System.Drawing.Size(109, 27);
            this.BCance.TabIndex = 1;
            this.BCance.Text = "取消";
            this.BCance.UseVisualStyleBackColor = true;
            this.BCance.Click += new System.EventHandler(this.BCance_Click);
            // 
            // TimRun
            // 
            this.TimRun.Tick += new System.EventHandler(this.TimRun_Tick);
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(620, 49);
            this.Controls.Add(this.BCance);
            this.Controls.Add(this.PBar);
            this.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "在线升级";
            this.Load += new System.EventHandler(this.FrmMain_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ProgressBar PBar;
        private System.Windows.Forms.Button BCance;
        private System.Windows.Forms.Timer TimRun;
    }
}
