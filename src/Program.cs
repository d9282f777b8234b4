using System;
using System.Windows.Forms;

namespace ProcessLimiter {
	static class Program {
		[STAThread]
		static void Main() {
			// Under Mono, Application.Run(Form) activates the form after Load, which undoes a start
			// minimized, and a window shown before its handle exists stays behind, empty, when Load
			// recreates the handle for the tray. So the handle is made first, then the form is
			// shown, and the loop ends when it closes.
			FormMain form = new FormMain();
			IntPtr handle = form.Handle;
			form.FormClosed += delegate { Application.ExitThread(); };
			form.Show();
			Application.Run();
		}
	}
}
