/*
 * Dialog that loads a Smoke2D's time step into a numeric field and writes it back only on OK; OK
 * and Cancel both close the form afterwards.
 */
using System;
using System.Windows.Forms;
using SmokeClass;

namespace MyDirectXAppDevice.settings
{
    /// <summary>
    /// Shows the smoke's time step. OK writes the value to the smoke, Cancel leaves the smoke as it
    /// was.
    /// </summary>
    public class SettingsForm : System.Windows.Forms.Form
    {
        private Label timestepLabel;
        private NumericUpDown timestepNumericUpDown;
        private Button okButton;
        private Button cancelButton;

        private Smoke2D smoke;

        public SettingsForm(Smoke2D smoke)
        {
            InitializeComponent();

            this.smoke = smoke;
            // Setting Value throws if the time step lies outside the field's Minimum and Maximum,
            // so InitializeComponent must run first.
            timestepNumericUpDown.Value = (decimal)smoke.timestep;
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.timestepLabel = new System.Windows.Forms.Label();
            this.timestepNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.timestepNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // timestepLabel
            // 
            this.timestepLabel.AutoSize = true;
            this.timestepLabel.Location = new System.Drawing.Point(12, 14);
            this.timestepLabel.Name = "timestepLabel";
            this.timestepLabel.Size = new System.Drawing.Size(56, 13);
            this.timestepLabel.Text = "Time step:";
            // 
            // timestepNumericUpDown
            // 
            // The minimum keeps the time step above zero.
            this.timestepNumericUpDown.DecimalPlaces = 4;
            this.timestepNumericUpDown.Increment = new decimal(new int[] { 1, 0, 0, 196608 });
            this.timestepNumericUpDown.Location = new System.Drawing.Point(90, 12);
            this.timestepNumericUpDown.Maximum = new decimal(new int[] { 1, 0, 0, 0 });
            this.timestepNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 262144 });
            this.timestepNumericUpDown.Name = "timestepNumericUpDown";
            this.timestepNumericUpDown.Size = new System.Drawing.Size(100, 20);
            this.timestepNumericUpDown.TabIndex = 0;
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(34, 48);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(115, 48);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // SettingsForm
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(202, 83);
            this.Controls.Add(this.timestepLabel);
            this.Controls.Add(this.timestepNumericUpDown);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Settings";
            ((System.ComponentModel.ISupportInitialize)(this.timestepNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void okButton_Click(object sender, EventArgs e)
        {
            // The decimal is narrowed to float; Diffuse and Advection read timestep on each call,
            // so the next frame uses the new step.
            smoke.timestep = (float)timestepNumericUpDown.Value;
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
