using H.Formatters;
using H.Pipes;
using H.Pipes.Args;

namespace crosshair
{
    public partial class crosshair_win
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

        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // crosshair_win
            // 
            AutoScaleDimensions = new SizeF(11F, 24F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(180, 144);
            Name = "crosshair_win";
            Text = "Form1";
            TopMost = true;
            ResumeLayout(false);
        }

        private void HideWithLog()
        {
            Hide();
            Console.WriteLine("crosshair hide");
        }

        private void HideWindow()
        {
            Hide();
        }

    }
}
