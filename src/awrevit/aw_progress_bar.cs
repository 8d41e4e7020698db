/*
 * Shows a small non-modal window that reports progress through the named steps of an export. The
 * constructor shows it at once. start_step resets the bar for a step with a given count.
 * increment_step advances the bar by one and updates the counter and elapsed-time labels at most
 * once per whole second of stopwatch time.
 */
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using aw_revit.Resources;

namespace awrevit
{
    public class aw_progress_bar : Form
    {
		private ProgressBar _progress_bar;
		private Label _step_description;
		private Label _element_count;
		private Label _elapsed_time;
		private long _last_refresh;
        private Stopwatch _stw;
			
		public aw_progress_bar()
		{
			_step_description = new Label();
			_step_description.Location = new Point(10,10);
			_step_description.Size = new Size(200, 20);

			_progress_bar = new ProgressBar();
			_progress_bar.Minimum = 0;
			_progress_bar.Visible = true;
			_progress_bar.Value = 0;
			_progress_bar.Step = 1;
			_progress_bar.Location = new Point(10, 30);
			_progress_bar.Size = new Size(200, 20);

			_element_count = new Label();
			_element_count.Location = new Point(10,55);
			_element_count.Size = new Size(200, 20);

			_elapsed_time = new Label();
			_elapsed_time.Location = new Point(10,75);
			_elapsed_time.Size = new Size(200, 20);
			
			Controls.Add(_step_description);
			Controls.Add(_progress_bar);
			Controls.Add(_element_count);
			Controls.Add(_elapsed_time);
			Text = "Sending data to ArchiWIZARD...";
			ResumeLayout(true);
			Size = new Size(360, 150);
			
			_stw = new Stopwatch();
			_stw.Start();
            _last_refresh = 0;

			if (Aw_Application._icon != null)
				Icon = Aw_Application._icon;
			
			Show();
		}
		
		public void start_step(string step_name, int num_steps)
		{
			_progress_bar.Value = 0;
			_progress_bar.Maximum = num_steps;
			// Refresh repaints the control immediately instead of waiting for queued paint
			// messages.
			_progress_bar.Refresh();
			_step_description.Text = step_name;
			_step_description.Refresh();
			Show();
		}
		
		public void increment_step()
		{
			_progress_bar.PerformStep();
			long elapsed_seconds = _stw.ElapsedMilliseconds / 1000;
			// Labels update only when the whole-second count changes: at 2.4 s the count is 2, and
			// calls up to 3.0 s skip the update. During the first second the labels stay empty.
			if (elapsed_seconds != _last_refresh)
			{
				_last_refresh = elapsed_seconds;
				_element_count.Text = _progress_bar.Value.ToString() + " / " + _progress_bar.Maximum.ToString();
				_element_count.Refresh();
				_elapsed_time.Text = Strings.ElapsedTime + " : " + elapsed_seconds.ToString() + " " + Strings.sec;
        _elapsed_time.Refresh();
        Refresh();
        Show();
      }
    }
  }
}
