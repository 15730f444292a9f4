namespace BriviLix
{
    partial class SpellCheckerForm
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListBox SuggestionsListBox;
        private System.Windows.Forms.TextBox Word;
        private System.Windows.Forms.Button IgnoreButton;
        private System.Windows.Forms.Button IgnoreAllButton;
        private System.Windows.Forms.Button ReplaceButton;
        private System.Windows.Forms.Button ExitButton;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button ReplaceAllButton;
        private System.Windows.Forms.Button Add;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.SuggestionsListBox = new System.Windows.Forms.ListBox();
            this.Word = new System.Windows.Forms.TextBox();
            this.IgnoreButton = new System.Windows.Forms.Button();
            this.IgnoreAllButton = new System.Windows.Forms.Button();
            this.ReplaceButton = new System.Windows.Forms.Button();
            this.ExitButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.ReplaceAllButton = new System.Windows.Forms.Button();
            this.Add = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.SuggestionsListBox.FormattingEnabled = true;
            this.SuggestionsListBox.Location = new System.Drawing.Point(7, 51);
            this.SuggestionsListBox.Name = "SuggestionsListBox";
            this.SuggestionsListBox.Size = new System.Drawing.Size(351, 134);
            this.SuggestionsListBox.TabIndex = 3;
            this.SuggestionsListBox.SelectedIndexChanged += new System.EventHandler(this.SuggestionsListBox_SelectedIndexChanged);
            this.Word.Location = new System.Drawing.Point(7, 12);
            this.Word.Name = "Word";
            this.Word.Size = new System.Drawing.Size(351, 20);
            this.Word.TabIndex = 5;
            this.Word.TextChanged += new System.EventHandler(this.Word_TextChanged);
            this.IgnoreButton.Location = new System.Drawing.Point(364, 99);
            this.IgnoreButton.Name = "IgnoreButton";
            this.IgnoreButton.Size = new System.Drawing.Size(142, 23);
            this.IgnoreButton.TabIndex = 6;
            this.IgnoreButton.Text = "I&gnore";
            this.IgnoreButton.UseVisualStyleBackColor = true;
            this.IgnoreButton.Click += new System.EventHandler(this.IgnoreButton_Click);
            this.IgnoreAllButton.Location = new System.Drawing.Point(364, 128);
            this.IgnoreAllButton.Name = "IgnoreAllButton";
            this.IgnoreAllButton.Size = new System.Drawing.Size(142, 23);
            this.IgnoreAllButton.TabIndex = 7;
            this.IgnoreAllButton.Text = "Ignore &all";
            this.IgnoreAllButton.UseVisualStyleBackColor = true;
            this.IgnoreAllButton.Click += new System.EventHandler(this.IgnoreAllButton_Click);
            this.ReplaceButton.Enabled = false;
            this.ReplaceButton.Location = new System.Drawing.Point(364, 12);
            this.ReplaceButton.Name = "ReplaceButton";
            this.ReplaceButton.Size = new System.Drawing.Size(142, 23);
            this.ReplaceButton.TabIndex = 8;
            this.ReplaceButton.Text = "Replace";
            this.ReplaceButton.UseVisualStyleBackColor = true;
            this.ReplaceButton.Click += new System.EventHandler(this.ReplaceButton_Click);
            this.ExitButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ExitButton.Location = new System.Drawing.Point(364, 157);
            this.ExitButton.Name = "ExitButton";
            this.ExitButton.Size = new System.Drawing.Size(142, 23);
            this.ExitButton.TabIndex = 10;
            this.ExitButton.Text = "S&top spell checking";
            this.ExitButton.UseVisualStyleBackColor = true;
            this.ExitButton.Click += new System.EventHandler(this.ExitButton_Click);
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 35);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(116, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Su&ggested corrections:";
            this.ReplaceAllButton.Enabled = false;
            this.ReplaceAllButton.Location = new System.Drawing.Point(364, 41);
            this.ReplaceAllButton.Name = "ReplaceAllButton";
            this.ReplaceAllButton.Size = new System.Drawing.Size(142, 23);
            this.ReplaceAllButton.TabIndex = 11;
            this.ReplaceAllButton.Text = "Replace All";
            this.ReplaceAllButton.UseVisualStyleBackColor = true;
            this.ReplaceAllButton.Click += new System.EventHandler(this.ReplaceAll_Click);
            this.Add.Location = new System.Drawing.Point(364, 70);
            this.Add.Name = "Add";
            this.Add.Size = new System.Drawing.Size(142, 23);
            this.Add.TabIndex = 12;
            this.Add.Text = "&Add";
            this.Add.UseVisualStyleBackColor = true;
            this.Add.Click += new System.EventHandler(this.Add_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.ExitButton;
            this.ClientSize = new System.Drawing.Size(518, 190);
            this.ControlBox = false;
            this.Controls.Add(this.Add);
            this.Controls.Add(this.ReplaceAllButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.ExitButton);
            this.Controls.Add(this.ReplaceButton);
            this.Controls.Add(this.IgnoreAllButton);
            this.Controls.Add(this.IgnoreButton);
            this.Controls.Add(this.Word);
            this.Controls.Add(this.SuggestionsListBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SpellCheckerForm";
            this.Opacity = 0.95D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "SpellChecker";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.SpellChecker_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
