using System;
using System.Drawing;
using System.Windows.Forms;

namespace ControlsExample
{
	static class Program
	{
		// Opens a window with one of each control. With a file name as argument it saves a
		// screenshot of the window there after a second and exits.
		[STAThread]
		static void Main(string[] args)
		{
			Form form = new Form { Text = "Controls example", ClientSize = new Size(360, 250), BackColor = Color.White };
			form.Controls.Add(new GradientButton.GradientButton { Location = new Point(10, 10), Size = new Size(180, 100),
				HeaderText = "GradientButton", DetailsText = "Details text under the header." });
			form.Controls.Add(new GradientButton.ArrowControl { Location = new Point(10, 125), Size = new Size(286, 26),
				ArrowDirection = GradientButton.ArrowDirection.LeftRight });
			form.Controls.Add(new Zenlavia.ArrowControl { Location = new Point(10, 165), Size = new Size(308, 24), ForeColor = Color.Navy });
			form.Controls.Add(new Zenlavia.Widgets.XHeader { Location = new Point(10, 205), Size = new Size(335, 25), Title = "XHeader title" });
			if (args.Length > 0)
			{
				Timer timer = new Timer { Interval = 1000 };
				timer.Tick += delegate
				{
					using (Bitmap shot = new Bitmap(form.Width, form.Height))
					{
						using (Graphics g = Graphics.FromImage(shot))
							g.CopyFromScreen(form.Location, Point.Empty, form.Size);
						shot.Save(args[0]);
					}
					form.Close();
				};
				timer.Start();
			}
			Application.Run(form);
		}
	}
}
