namespace Zenlavia
{
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	public partial class ArrowControl : UserControl
	{
		private Container components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ArrowControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "ArrowControl";
			this.Size = new System.Drawing.Size(308, 24);
			this.ResumeLayout(false);
		}
	} // class ArrowControl
} // ns: Zenlavia
