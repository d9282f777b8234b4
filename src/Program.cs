using System;
using System.Windows.Forms;

namespace ProcessLimiter {
	static class Program {
		[STAThread]
		static void Main() {
			Application.Run(new FormMain());
		}
	}
}
