namespace Utilities
{
    partial class EZMessageBox
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EZMessageBox));
            this.Button2 = new System.Windows.Forms.Button();
            this.Button3 = new System.Windows.Forms.Button();
            this.Button1 = new System.Windows.Forms.Button();
            this.MessageTextBox = new System.Windows.Forms.TextBox();
            this.Button4 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // Button2
            // 
            this.Button2.Location = new System.Drawing.Point(154, 199);
            this.Button2.Name = "Button2";
            this.Button2.Size = new System.Drawing.Size(71, 23);
            this.Button2.TabIndex = 8;
            this.Button2.Text = "Ok";
            this.Button2.UseVisualStyleBackColor = true;
            this.Button2.Visible = false;
            this.Button2.Click += new System.EventHandler(this.Button2_Click);
            // 
            // Button3
            // 
            this.Button3.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Button3.Location = new System.Drawing.Point(185, 199);
            this.Button3.Name = "Button3";
            this.Button3.Size = new System.Drawing.Size(71, 23);
            this.Button3.TabIndex = 7;
            this.Button3.Text = "Cancel";
            this.Button3.UseVisualStyleBackColor = true;
            this.Button3.Visible = false;
            this.Button3.Click += new System.EventHandler(this.Button3_Click);
            // 
            // Button1
            // 
            this.Button1.Location = new System.Drawing.Point(113, 199);
            this.Button1.Name = "Button1";
            this.Button1.Size = new System.Drawing.Size(71, 23);
            this.Button1.TabIndex = 6;
            this.Button1.Text = "Ok";
            this.Button1.UseVisualStyleBackColor = true;
            this.Button1.Visible = false;
            this.Button1.Click += new System.EventHandler(this.Button1_Click);
            // 
            // MessageTextBox
            // 
            this.MessageTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MessageTextBox.ForeColor = System.Drawing.Color.Black;
            this.MessageTextBox.HideSelection = false;
            this.MessageTextBox.Location = new System.Drawing.Point(6, 5);
            this.MessageTextBox.Multiline = true;
            this.MessageTextBox.Name = "MessageTextBox";
            this.MessageTextBox.ReadOnly = true;
            this.MessageTextBox.Size = new System.Drawing.Size(363, 180);
            this.MessageTextBox.TabIndex = 5;
            this.MessageTextBox.TabStop = false;
            // 
            // Button4
            // 
            this.Button4.Location = new System.Drawing.Point(248, 199);
            this.Button4.Name = "Button4";
            this.Button4.Size = new System.Drawing.Size(71, 23);
            this.Button4.TabIndex = 9;
            this.Button4.Text = "Ok";
            this.Button4.UseVisualStyleBackColor = true;
            this.Button4.Visible = false;
            this.Button4.Click += new System.EventHandler(this.Button4_Click);
            // 
            // EZMessageBox
            // 
            this.AcceptButton = this.Button1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(374, 231);
            this.Controls.Add(this.Button4);
            this.Controls.Add(this.Button2);
            this.Controls.Add(this.Button3);
            this.Controls.Add(this.Button1);
            this.Controls.Add(this.MessageTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(380, 267);
            this.MinimumSize = new System.Drawing.Size(380, 267);
            this.Name = "EZMessageBox";
            this.Text = "EZMessageBox";
            this.Load += new System.EventHandler(this.EZMessageBox_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button Button2;
        private System.Windows.Forms.Button Button3;
        private System.Windows.Forms.Button Button1;
        private System.Windows.Forms.TextBox MessageTextBox;
        private System.Windows.Forms.Button Button4;
    }
}
