namespace zenteVia.UI
{
    partial class LoginFormCEF
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.PictureBox pictureBox_IconWarning;
        private System.Windows.Forms.Label label_CEF_MSG;
        private System.Windows.Forms.Button button_close;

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
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.pictureBox_IconWarning = new System.Windows.Forms.PictureBox();
            this.label_CEF_MSG = new System.Windows.Forms.Label();
            this.button_close = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_IconWarning)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBox2.BackColor = System.Drawing.Color.Gold;
            this.groupBox2.Location = new System.Drawing.Point(28, 73);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(10, 391);
            this.groupBox2.TabIndex = 9;
            this.groupBox2.TabStop = false;
            this.groupBox2.Visible = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.richTextBox1);
            this.groupBox1.Controls.Add(this.pictureBox_IconWarning);
            this.groupBox1.Controls.Add(this.label_CEF_MSG);
            this.groupBox1.Location = new System.Drawing.Point(28, 66);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(567, 398);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Visible = false;
            // 
            // richTextBox1
            // 
            this.richTextBox1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox1.Location = new System.Drawing.Point(123, 136);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(450, 64);
            this.richTextBox1.TabIndex = 6;
            this.richTextBox1.Text = "CEF for SOLIDWORKS Applications is not installed. SOLIDWORKS needs \"CEF for SOLIDW" +
    "ORKS Applications\" for user authentication. Please reinstall / repair SOLIDWORK" +
    "S. ";
            this.richTextBox1.Visible = false;
            // 
            // pictureBox_IconWarning
            // 
            this.pictureBox_IconWarning.Location = new System.Drawing.Point(50, 77);
            this.pictureBox_IconWarning.Name = "pictureBox_IconWarning";
            this.pictureBox_IconWarning.Size = new System.Drawing.Size(55, 50);
            this.pictureBox_IconWarning.TabIndex = 3;
            this.pictureBox_IconWarning.TabStop = false;
            this.pictureBox_IconWarning.Visible = false;
            // 
            // label_CEF_MSG
            // 
            this.label_CEF_MSG.AutoSize = true;
            this.label_CEF_MSG.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_CEF_MSG.Location = new System.Drawing.Point(101, 86);
            this.label_CEF_MSG.Name = "label_CEF_MSG";
            this.label_CEF_MSG.Size = new System.Drawing.Size(486, 24);
            this.label_CEF_MSG.TabIndex = 2;
            this.label_CEF_MSG.Text = "CEF for SOLIDWORKS Applications is not installed ";
            this.label_CEF_MSG.Visible = false;
            // 
            // button_close
            // 
            this.button_close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_close.Location = new System.Drawing.Point(520, 520);
            this.button_close.Name = "button_close";
            this.button_close.Size = new System.Drawing.Size(75, 23);
            this.button_close.TabIndex = 10;
            this.button_close.Text = "Ok";
            this.button_close.UseVisualStyleBackColor = true;
            this.button_close.Visible = false;
            this.button_close.Click += new System.EventHandler(this.button_close_Click);
            // 
            // LoginFormCEF
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ClientSize = new System.Drawing.Size(631, 608);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.button_close);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoginFormCEF";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "LoginFormCEF";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LoginFormCEF_FormClosing);
            this.Load += new System.EventHandler(this.LoginFormCEF_Load);
            this.SizeChanged += new System.EventHandler(this.LoginFormCEF_SizeChanged);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_IconWarning)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
