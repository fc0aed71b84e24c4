namespace DalnoTia
{
    partial class FrmMain
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label lbl_HeightText;
        private System.Windows.Forms.Label lbl_LowText;
        private System.Windows.Forms.Button btn_HeightGuest;
        private System.Windows.Forms.TextBox tbx_HeightPwd;
        private System.Windows.Forms.Button btn_HeightOperator;
        private System.Windows.Forms.PictureBox pbx_HeightImg;
        private System.Windows.Forms.PictureBox pbx_LowImg;
        private System.Windows.Forms.PictureBox pbx_Logo;
        private System.Windows.Forms.TextBox tbx_LowPwd;
        private System.Windows.Forms.Button btn_LowGuest;
        private System.Windows.Forms.Button btn_LowOperator;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.lbl_HeightText = new System.Windows.Forms.Label();
            this.lbl_LowText = new System.Windows.Forms.Label();
            this.btn_HeightGuest = new System.Windows.Forms.Button();
            this.tbx_HeightPwd = new System.Windows.Forms.TextBox();
            this.btn_HeightOperator = new System.Windows.Forms.Button();
            this.pbx_HeightImg = new System.Windows.Forms.PictureBox();
            this.pbx_LowImg = new System.Windows.Forms.PictureBox();
            this.pbx_Logo = new System.Windows.Forms.PictureBox();
            this.tbx_LowPwd = new System.Windows.Forms.TextBox();
            this.btn_LowGuest = new System.Windows.Forms.Button();
            this.btn_LowOperator = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pbx_HeightImg)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbx_LowImg)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbx_Logo)).BeginInit();
            this.SuspendLayout();
            // 
            // lbl_HeightText
            // 
            this.lbl_HeightText.Font = new System.Drawing.Font("Arial", 12.5F);
            this.lbl_HeightText.ForeColor = System.Drawing.Color.DeepSkyBlue;
            this.lbl_HeightText.Location = new System.Drawing.Point(673, 345);
            this.lbl_HeightText.Name = "lbl_HeightText";
            this.lbl_HeightText.Size = new System.Drawing.Size(325, 28);
            this.lbl_HeightText.TabIndex = 247;
            this.lbl_HeightText.Text = "HIGH VOLTAGE";
            this.lbl_HeightText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lbl_LowText
            // 
            this.lbl_LowText.Font = new System.Drawing.Font("Arial", 12.5F);
            this.lbl_LowText.ForeColor = System.Drawing.Color.Red;
            this.lbl_LowText.Location = new System.Drawing.Point(143, 345);
            this.lbl_LowText.Name = "lbl_LowText";
            this.lbl_LowText.Size = new System.Drawing.Size(325, 28);
            this.lbl_LowText.TabIndex = 246;
            this.lbl_LowText.Text = "LOW VOLTAGE";
            this.lbl_LowText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btn_HeightGuest
            // 
            this.btn_HeightGuest.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.btn_HeightGuest.Font = new System.Drawing.Font("Arial", 12.5F);
            this.btn_HeightGuest.ForeColor = System.Drawing.SystemColors.ActiveBorder;
            this.btn_HeightGuest.Location = new System.Drawing.Point(673, 405);
            this.btn_HeightGuest.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btn_HeightGuest.Name = "btn_HeightGuest";
            this.btn_HeightGuest.Size = new System.Drawing.Size(325, 55);
            this.btn_HeightGuest.TabIndex = 245;
            this.btn_HeightGuest.Text = "USER FREE ACCESS";
            this.btn_HeightGuest.UseVisualStyleBackColor = false;
            // 
            // tbx_HeightPwd
            // 
            this.tbx_HeightPwd.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.tbx_HeightPwd.Font = new System.Drawing.Font("Arial", 14.5F);
            this.tbx_HeightPwd.ForeColor = System.Drawing.SystemColors.ActiveBorder;
            this.tbx_HeightPwd.Location = new System.Drawing.Point(673, 579);
            this.tbx_HeightPwd.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.tbx_HeightPwd.Name = "tbx_HeightPwd";
            this.tbx_HeightPwd.PasswordChar = '*';
            this.tbx_HeightPwd.Size = new System.Drawing.Size(325, 41);
            this.tbx_HeightPwd.TabIndex = 244;
            // 
            // btn_HeightOperator
            // 
            this.btn_HeightOperator.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.btn_HeightOperator.Font = new System.Drawing.Font("Arial", 12.5F);
            this.btn_HeightOperator.ForeColor = System.Drawing.SystemColors.ActiveBorder;
            this.btn_HeightOperator.Location = new System.Drawing.Point(673, 492);
            this.btn_HeightOperator.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btn_HeightOperator.Name = "btn_HeightOperator";
            this.btn_HeightOperator.Size = new System.Drawing.Size(325, 55);
            this.btn_HeightOperator.TabIndex = 243;
            this.btn_HeightOperator.Text = "OPERATOR ACCESS";
            this.btn_HeightOperator.UseVisualStyleBackColor = false;
            // 
            // pbx_HeightImg
            // 
            this.pbx_HeightImg.Image = ((System.Drawing.Image)(resources.GetObject("pbx_HeightImg.Image")));
            this.pbx_HeightImg.Location = new System.Drawing.Point(762, 170);
            this.pbx_HeightImg.Name = "pbx_HeightImg";
            this.pbx_HeightImg.Size = new System.Drawing.Size(147, 147);
            this.pbx_HeightImg.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbx_HeightImg.TabIndex = 242;
            this.pbx_HeightImg.TabStop = false;
            // 
            // pbx_LowImg
            // 
            this.pbx_LowImg.Image = ((System.Drawing.Image)(resources.GetObject("pbx_LowImg.Image")));
            this.pbx_LowImg.Location = new System.Drawing.Point(232, 170);
            this.pbx_LowImg.Name = "pbx_LowImg";
            this.pbx_LowImg.Size = new System.Drawing.Size(147, 147);
            this.pbx_LowImg.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbx_LowImg.TabIndex = 241;
            this.pbx_LowImg.TabStop = false;
            // 
            // pbx_Logo
            // 
            this.pbx_Logo.Image = ((System.Drawing.Image)(resources.GetObject("pbx_Logo.Image")));
            this.pbx_Logo.Location = new System.Drawing.Point(432, 57);
            this.pbx_Logo.Margin = new System.Windows.Forms.Padding(4);
            this.pbx_Logo.Name = "pbx_Logo";
            this.pbx_Logo.Size = new System.Drawing.Size(230, 52);
            this.pbx_Logo.TabIndex = 239;
            this.pbx_Logo.TabStop = false;
            // 
            // tbx_LowPwd
            // 
            this.tbx_LowPwd.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.tbx_LowPwd.Font = new System.Drawing.Font("Arial", 14.5F);
            this.tbx_LowPwd.ForeColor = System.Drawing.SystemColors.ActiveBorder;
            this.tbx_LowPwd.Location = new System.Drawing.Point(143, 579);
            this.tbx_LowPwd.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.tbx_LowPwd.Name = "tbx_LowPwd";
            this.tbx_LowPwd.PasswordChar = '*';
            this.tbx_LowPwd.Size = new System.Drawing.Size(325, 41);
            this.tbx_LowPwd.TabIndex = 240;
            // 
            // btn_LowGuest
            // 
            this.btn_LowGuest.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.btn_LowGuest.Font = new System.Drawing.Font("Arial", 12.5F);
            this.btn_LowGuest.ForeColor = System.Drawing.SystemColors.ActiveBorder;
            this.btn_LowGuest.Location = new System.Drawing.Point(143, 405);
            this.btn_LowGuest.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btn_LowGuest.Name = "btn_LowGuest";
            this.btn_LowGuest.Size = new System.Drawing.Size(325, 55);
            this.btn_LowGuest.TabIndex = 237;
            this.btn_LowGuest.Text = "USER FREE ACCESS";
            this.btn_LowGuest.UseVisualStyleBackColor = false;
            // 
            // btn_LowOperator
            // 
            this.btn_LowOperator.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.btn_LowOperator.Font = new System.Drawing.Font("Arial", 12.5F);
            this.btn_LowOperator.ForeColor = System.Drawing.SystemColors.ActiveBorder;
            this.btn_LowOperator.Location = new System.Drawing.Point(143, 492);
            this.btn_LowOperator.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btn_LowOperator.Name = "btn_LowOperator";
            this.btn_LowOperator.Size = new System.Drawing.Size(325, 55);
            this.btn_LowOperator.TabIndex = 238;
            this.btn_LowOperator.Text = "OPERATOR ACCESS";
            this.btn_LowOperator.UseVisualStyleBackColor = false;
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(1146, 720);
            this.Controls.Add(this.lbl_HeightText);
            this.Controls.Add(this.lbl_LowText);
            this.Controls.Add(this.btn_HeightGuest);
            this.Controls.Add(this.tbx_HeightPwd);
            this.Controls.Add(this.btn_HeightOperator);
            this.Controls.Add(this.pbx_HeightImg);
            this.Controls.Add(this.pbx_LowImg);
            this.Controls.Add(this.pbx_Logo);
            this.Controls.Add(this.tbx_LowPwd);
            this.Controls.Add(this.btn_LowGuest);
            this.Controls.Add(this.btn_LowOperator);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form1";
            ((System.ComponentModel.ISupportInitialize)(this.pbx_HeightImg)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbx_LowImg)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbx_Logo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
