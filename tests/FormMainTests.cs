/*
 * Drives FormMain through its menus, tray items, grid and start button, then checks the grid,
 * status line, options and setting.xml that result. Each test starts and ends with no setting
 * file: the constructor and Dispose delete it. Dispose also disposes every form Open made and
 * kills every helper process Child started, found by name. Open builds the form as Program.Main
 * does, and Pump or DoEvents runs queued messages so clicks and timers take effect before
 * asserting. Modal dialogs are answered by Answer, whose timer ticks inside the dialog's own
 * message loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using ProcessLimiter;
using Xunit;

// Every test reads and writes the one setting.xml beside ProcessLimiter.exe.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProcessLimiter.Tests {
	public class FormMainTests : IDisposable {
		/// <summary>
		/// Path of setting.xml beside the assembly holding FormMain; every test and the form under
		/// test share this one file.
		/// </summary>
		static readonly string SettingPath = Path.Combine(Path.GetDirectoryName(typeof(FormMain).Assembly.Location), "setting.xml");
		/// <summary>
		/// Forms made by Open, kept so Dispose can dispose them even when a test fails part way.
		/// </summary>
		readonly List<Form> forms = new List<Form>();
		/// <summary>
		/// Process names, not ids, of helpers started by Child; killing by name also reaches a
		/// grandchild that runs under the same name.
		/// </summary>
		readonly List<string> children = new List<string>();

		public FormMainTests() {
			// Each test starts with no setting file, so a file left by an earlier test or run
			// cannot fill the grid.
			File.Delete(SettingPath);
		}

		public void Dispose() {
			foreach( Form form in forms ) {
				form.Dispose();
			}
			// Events still queued for the disposed windows are drained here, not in the next test.
			Pump(200);
			// a parent before its child, so that no child ends while it is being killed
			foreach( Process child in children.SelectMany(Process.GetProcessesByName).OrderBy(child => child.Id) ) {
				child.Kill();
			}
			File.Delete(SettingPath);
		}

		FormMain Open() {
			// as Program.Main starts it
			FormMain form = new FormMain();
			forms.Add(form);
			// Reading Handle creates the window before Show, the order Program.Main uses; the 100
			// ms pump lets the events from Show run before the test looks.
			IntPtr handle = form.Handle;
			form.Show();
			Pump(100);
			return form;
		}

		/// <summary>
		/// Runs queued messages every 20 ms until the time is up or until returns true; until is
		/// checked before each round, so a condition already true returns at once. Example:
		/// Pump(3000, () =&gt; child.HasExited) stops soon after the child ends, or after about 3
		/// s.
		/// </summary>
		static void Pump(int milliseconds, Func<bool> until = null) {
			Stopwatch watch = Stopwatch.StartNew();
			while( watch.ElapsedMilliseconds < milliseconds && (until == null || !until()) ) {
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
		}

		/// <summary>
		/// Searches nested controls too; the result is null when the name is absent or the control
		/// is not a T.
		/// </summary>
		static T Find<T>(Form form, string name) where T : class {
			return form.Controls.Find(name, true).FirstOrDefault() as T;
		}

		/// <summary>
		/// Looks one level below each top menu; Single throws when the name is missing or found
		/// twice, failing the test.
		/// </summary>
		static ToolStripMenuItem Menu(Form form, string name) {
			return Find<MenuStrip>(form, "mainMenuStrip").Items.OfType<ToolStripMenuItem>()
				.SelectMany(menu => menu.DropDownItems.OfType<ToolStripMenuItem>()).Single(item => item.Name == name);
		}

		static ToolStripMenuItem Tray(Form form, string name) {
			// The tray menu is reached through FormMain's private field by reflection, as Find
			// only searches Controls; if the field is renamed, GetField returns null and GetValue
			// throws.
			ContextMenuStrip menu = (ContextMenuStrip)typeof(FormMain).GetField("tasktrayContextMenuStrip", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
			return (ToolStripMenuItem)menu.Items[name];
		}

		static void Click(Form form, string name) {
			// PerformClick runs the handler at once; DoEvents then handles messages it posted
			// before the test asserts.
			Menu(form, name).PerformClick();
			Application.DoEvents();
		}

		static DataGridView Grid(Form form) {
			return Find<DataGridView>(form, "mainDataGridView");
		}

		static string Status(FormMain form) {
			return form.mainStatusStrip.Items[0].Text;
		}

		static string Row(DataGridView grid, int index) {
			// Joins cell values with '/', in the same order WriteSetting takes them, so a row read
			// back compares with the string written; a null value becomes an empty string.
			return string.Join("/", grid.Rows[index].Cells.Cast<DataGridViewCell>().Select(cell => Convert.ToString(cell.Value)));
		}

		/// <summary>
		/// Rows are Check/Process/User/CPU/Priority. Example: "True/sleep/ALL/10/Idle" becomes one
		/// List element with Check True and CPU 10. A row with fewer than five parts makes
		/// string.Format throw.
		/// </summary>
		static void WriteSetting(string option, params string[] rows) {
			string lists = string.Concat(rows.Select(row => {
				string[] cells = row.Split('/');
				return string.Format("<List><Check>{0}</Check><Process>{1}</Process><User>{2}</User><CPU>{3}</CPU><Priority>{4}</Priority></List>", cells);
			}));
			// The option text goes in unescaped, so it can hold several elements.
			File.WriteAllText(SettingPath, "<Setting><Option>" + option + "</Option>" + lists + "</Setting>");
		}

		// Runs answer on the first open dialog that matches, from within its modal loop.
		static void Answer(Func<Form, bool> match, Action<Form> answer) {
			// ShowDialog blocks the test until the dialog closes, but a timer's Tick still fires
			// inside the dialog's modal loop on the same thread. The timer keeps ticking until a
			// match appears, and it is stopped before answer runs so a dialog is answered once.
			Timer timer = new Timer { Interval = 200 };
			timer.Tick += (sender, e) => {
				// match must rule out forms that stay open, such as FormMain, or the wrong window
				// would be answered.
				Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(match);
				if( dialog != null ) {
					timer.Stop();
					answer(dialog);
				}
			};
			timer.Start();
		}

		static XmlDocument ReadSetting() {
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.Load(SettingPath);
			return xmldoc;
		}

		[Fact]
		public void Start_FillsRowsAndOptionsFromSettingFile() {
			// WIndowWidth and WIndowHeight keep this spelling, as the saved file has them too; XML
			// names are case sensitive.
			WriteSetting("<Startup>False</Startup><Minimized>False</Minimized><Tasktray>False</Tasktray><LocationSize>True</LocationSize>"
				+ "<WindowLocationX>30</WindowLocationX><WindowLocationY>40</WindowLocationY><WIndowWidth>500</WIndowWidth><WIndowHeight>300</WIndowHeight>",
				"True/sleep/ALL/10/Idle", "False/cat/root/0/Exit");
			FormMain form = Open();

			Assert.Equal(2, Grid(form).RowCount);
			Assert.Equal("True/sleep/ALL/10/Idle", Row(Grid(form), 0));
			Assert.Equal("False/cat/root/0/Exit", Row(Grid(form), 1));
			Assert.EndsWith(" : [log]Load Setting.", Status(form));
			Assert.True(Menu(form, "locationSizeToolStripMenuItem").Checked);
			Assert.False(Menu(form, "startupToolStripMenuItem").Checked);
			// LocationSize True applies the stored place and size: (30, 40) with 500 by 300.
			Assert.Equal(new Rectangle(30, 40, 500, 300), form.Bounds);
			// Tasktray False keeps the form in the taskbar.
			Assert.True(form.ShowInTaskbar);
			Assert.Equal("Start", Find<Button>(form, "startButton").Text);
		}

		[Fact]
		public void Start_WithoutSettingFile_KeepsStatusAndDefaults() {
			FormMain form = Open();

			// With no file the status keeps its first text instead of a log line, and adding rows
			// stays enabled since monitoring has not started.
			Assert.Equal(0, Grid(form).RowCount);
			Assert.Equal("Now Loading...", Status(form));
			Assert.True(Menu(form, "addListToolStripMenuItem").Enabled);
		}

		[Fact]
		public void AddAndRemove_FromMenuAndGridContextMenu() {
			FormMain form = Open();
			DataGridView grid = Grid(form);

			Click(form, "addListToolStripMenuItem");
			// One add from the menu, one from the grid's context menu; each new row gets the
			// defaults checked below.
			grid.ContextMenuStrip.Items["dataAddListToolStripMenuItem"].PerformClick();
			Assert.Equal(2, grid.RowCount);
			Assert.Equal("True/notepad/ALL/0/Non", Row(grid, 1));
			Assert.EndsWith(" : [log]Add Iist.", Status(form));

			// The first row is renamed so the remaining row shows Remove took the selected row,
			// not the last.
			grid[1, 0].Value = "first";
			grid.Rows[0].Selected = true;
			Click(form, "removeListToolStripMenuItem");
			Assert.Equal(1, grid.RowCount);
			Assert.Equal("notepad", grid[1, 0].Value);

			grid.Rows[0].Selected = true;
			grid.ContextMenuStrip.Items["dataRemoveListToolStripMenuItem"].PerformClick();
			Assert.Equal(0, grid.RowCount);
		}

		[Fact]
		public void Save_WritesOptionAndOneListElementARow() {
			FormMain form = Open();
			Click(form, "addListToolStripMenuItem");
			Click(form, "addListToolStripMenuItem");
			Grid(form)[1, 1].Value = "sleep";

			Click(form, "saveSettingToolStripMenuItem");

			XmlDocument xmldoc = ReadSetting();
			Assert.EndsWith(" : [log]Save Setting.", Status(form));
			Assert.Equal("False", xmldoc.SelectSingleNode("/Setting/Option/Startup").InnerText);
			Assert.Equal(Convert.ToString(form.Width), xmldoc.SelectSingleNode("/Setting/Option/WIndowWidth").InnerText);
			XmlNodeList lists = xmldoc.SelectNodes("/Setting/List");
			Assert.Equal(2, lists.Count);
			Assert.Equal("sleep", lists[1].SelectSingleNode("Process").InnerText);
			Assert.Equal("Non", lists[1].SelectSingleNode("Priority").InnerText);

			// a cell with no value: the error is shown and the file keeps every row it had
			Grid(form)[2, 0].Value = null;
			// Without Answer closing the error box from its modal loop, Click would block.
			string caption = null;
			Answer(open => !(open is FormMain), box => {
				caption = box.Text;
				box.Close();
			});
			Click(form, "saveSettingToolStripMenuItem");
			Assert.Equal("Error", caption);
			Assert.EndsWith(" : [error]Failed to save the setting.", Status(form));
			lists = ReadSetting().SelectNodes("/Setting/List");
			Assert.Equal(2, lists.Count);
			Assert.Equal("ALL", lists[0].SelectSingleNode("User").InnerText);
		}

		[Fact]
		public void Reload_ReadsBackTheFileAndEmptiesTheGridWithoutIt() {
			FormMain form = Open();
			// The file is written after the form has loaded, so only Reload can bring in its row
			// and the Minimized option.
			WriteSetting("<Minimized>True</Minimized>", "True/sleep/ALL/5/High");
			Click(form, "addListToolStripMenuItem");
			Click(form, "addListToolStripMenuItem");

			Click(form, "reloadSettingToolStripMenuItem");
			Assert.Equal(1, Grid(form).RowCount);
			Assert.Equal("True/sleep/ALL/5/High", Row(Grid(form), 0));
			Assert.True(Menu(form, "minimizedToolStripMenuItem").Checked);
			Assert.EndsWith(" : [log]Load Setting.", Status(form));

			// Without a file Reload still empties the grid, and the status ends with the error
			// text below.
			File.Delete(SettingPath);
			Click(form, "reloadSettingToolStripMenuItem");
			Assert.Equal(0, Grid(form).RowCount);
			Assert.EndsWith(" : [error]Failed to save the setting.", Status(form));
		}

		[Fact]
		public void Options_FlipSaveAtOnceAndTakeEffectAtTheNextStart() {
			// The Exit row set below is what ends pl_auto once the next form starts monitoring by
			// itself.
			Process child = Child("pl_auto", "/bin/sleep", "300");
			FormMain form = Open();
			Click(form, "addListToolStripMenuItem");
			// Column 1 is the process name and column 4 the priority, the order Row and
			// WriteSetting use.
			Grid(form)[1, 0].Value = "pl_auto";
			Grid(form)[4, 0].Value = "Exit";
			// Mono centres the window again when the tray option recreates its handle, so the
			// place is set after that toggle.
			string[] names = { "useTasktrayToolStripMenuItem", "startupToolStripMenuItem", "minimizedToolStripMenuItem", "locationSizeToolStripMenuItem" };
			string[] keys = { "Tasktray", "Startup", "Minimized", "LocationSize" };
			// Each click saves at once, so the file holds True for that option straight after its
			// click.
			for( int index=0; index<names.Length; ++index ) {
				Click(form, names[index]);
				form.Bounds = new Rectangle(50, 60, 480, 280);
				Assert.True(Menu(form, names[index]).Checked);
				Assert.Equal("True", ReadSetting().SelectSingleNode("/Setting/Option/" + keys[index]).InnerText);
				Assert.EndsWith(" : [log]Save Setting.", Status(form));
			}
			Assert.False(form.ShowInTaskbar);
			form.Close();

			// With Startup, Minimized and Tasktray set, the next form starts minimized, hidden and
			// monitoring; LocationSize brings back the bounds set in the loop.
			FormMain next = Open();
			Assert.Equal(FormWindowState.Minimized, next.WindowState);
			Assert.False(next.Visible);
			Assert.False(next.ShowInTaskbar);
			Tray(next, "tasktrayShowToolStripMenuItem").PerformClick();
			Pump(200);
			Assert.Equal(new Rectangle(50, 60, 480, 280), next.Bounds);
			Assert.Equal("Stop", Find<Button>(next, "startButton").Text);
			Assert.EndsWith(" : [log]Start Monitoring.", Status(next));
			Pump(3000, () => child.HasExited);
			Assert.True(child.HasExited);

			// Monitoring is stopped first; unsetting Startup is then written to the file at once.
			Find<Button>(next, "startButton").PerformClick();
			Click(next, "startupToolStripMenuItem");
			Assert.False(Menu(next, "startupToolStripMenuItem").Checked);
			Assert.Equal("False", ReadSetting().SelectSingleNode("/Setting/Option/Startup").InnerText);
		}

		[Fact]
		public void Tray_HideOpenDoubleClickAndMinimizeHides() {
			FormMain form = Open();
			// The double click handler is private, so it is called by reflection with a left
			// double-click argument.
			MethodInfo doubleClick = typeof(FormMain).GetMethod("tasktrayNotifyIcon_MouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic);
			object[] arguments = { null, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) };

			// Hide both hides and minimizes; Show makes the form visible in Normal state.
			Tray(form, "tasktrayHideToolStripMenuItem").PerformClick();
			Pump(200);
			Assert.False(form.Visible);
			Assert.Equal(FormWindowState.Minimized, form.WindowState);

			Tray(form, "tasktrayShowToolStripMenuItem").PerformClick();
			Pump(200);
			Assert.True(form.Visible);
			Assert.Equal(FormWindowState.Normal, form.WindowState);

			// Each double click toggles: a visible form is hidden, a hidden one is shown and
			// restored to Normal.
			doubleClick.Invoke(form, arguments);
			Pump(200);
			Assert.False(form.Visible);
			doubleClick.Invoke(form, arguments);
			Pump(200);
			Assert.True(form.Visible);
			Assert.Equal(FormWindowState.Normal, form.WindowState);

			// With the tray option on, minimizing also hides the window.
			Click(form, "useTasktrayToolStripMenuItem");
			form.WindowState = FormWindowState.Minimized;
			Pump(200);
			Assert.False(form.Visible);
		}

		[Fact]
		public void About_ShowsNameAndVersionAndOkCloses() {
			FormMain form = Open();
			string text = null;
			// About is shown modally, so Answer reads every control's text and presses OK from
			// inside its loop.
			Answer(open => open is About, about => {
				text = string.Join("|", about.Controls.Cast<Control>().Select(control => control.Text));
				about.Controls.OfType<Button>().Single(button => button.Text == "OK").PerformClick();
			});

			Click(form, "aboutToolStripMenuItem");

			Assert.Contains("Process Limiter", text);
			Assert.Contains(typeof(FormMain).Assembly.GetName().Version.ToString(), text);
			// OK carries DialogResult.OK, so pressing it closes the dialog and no About form stays
			// open.
			Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), open => open is About);
		}

		[Fact]
		public void Close_FromFileMenuAndTray() {
			FormMain form = Open();
			// Both ways dispose the form at once, with no pumping needed.
			Click(form, "closeToolStripMenuItem");
			Assert.True(form.IsDisposed);

			form = Open();
			Tray(form, "tasktrayCloseToolStripMenuItem").PerformClick();
			Assert.True(form.IsDisposed);
		}

		/// <summary>
		/// The program is copied to a temp file named after name so the helper runs, and can be
		/// found and killed, under that process name; Pump waits up to 5 s for it to appear.
		/// </summary>
		Process Child(string name, string program, string arguments) {
			string path = Path.Combine(Path.GetTempPath(), name);
			File.Copy(program, path, true);
			children.Add(name);
			Process child = Process.Start(new ProcessStartInfo(path, arguments) { UseShellExecute = false });
			Pump(5000, () => Process.GetProcessesByName(name).Length > 0);
			return child;
		}

		/// <summary>
		/// Looks the process up again by id, so the priority comes from a new Process object rather
		/// than the one Child returned.
		/// </summary>
		static ProcessPriorityClass Priority(Process child) {
			return Process.GetProcessById(child.Id).PriorityClass;
		}

		[Fact]
		public void Monitor_AppliesCheckedRowsByNameOwnerAndCpu() {
			Process below = Child("pl_below", "/bin/sleep", "300");
			Process exit = Child("pl_exit", "/bin/sleep", "300");
			Process off = Child("pl_off", "/bin/sleep", "300");
			Process other = Child("pl_other", "/bin/sleep", "300");
			Process owner = Child("pl_owner", "/bin/sleep", "300");
			// Mono reads no CPU time of its own children, so the busy loop runs in a grandchild
			// while the child waits idle under the same name.
			Child("pl_busy", "/bin/sh", "-c \"(while :; do :; done) & wait\"");
			// Rows cover: name with ALL users, an Exit priority, a CPU threshold of 20 on pl_busy,
			// a CPU value "x" on the same name, pl_again before it runs, an unchecked row, an
			// owner nobody has, and the current user as owner.
			WriteSetting("", "True/pl_below/ALL/0/Below Normal", "True/pl_exit/ALL/0/Exit", "True/pl_busy/ALL/20/Below Normal",
				"True/pl_busy/ALL/x/Exit", "True/pl_again/ALL/0/Exit", "False/pl_off/ALL/0/Below Normal", "True/pl_other/nobody-here/0/Below Normal",
				"True/pl_owner/" + Environment.UserName + "/0/Below Normal");
			FormMain form = Open();
			Find<NumericUpDown>(form, "secondNumericUpDown").Value = 1;
			Button start = Find<Button>(form, "startButton");
			// Of the two pl_busy processes only the grandchild spinning the loop uses CPU, so the
			// count is expected to be 1.
			Func<int> busyBelow = () => Process.GetProcessesByName("pl_busy").Count(busy => busy.PriorityClass == ProcessPriorityClass.BelowNormal);

			start.PerformClick();
			Assert.Equal("Stop", start.Text);
			// While monitoring, the grid is read-only and adding rows is disabled.
			Assert.True(Grid(form).ReadOnly);
			Assert.False(Menu(form, "addListToolStripMenuItem").Enabled);
			Pump(8000, () => busyBelow() > 0 && exit.HasExited);

			Assert.Equal(ProcessPriorityClass.BelowNormal, Priority(below));
			Assert.True(exit.HasExited);
			// The "x" row with Exit ends neither pl_busy process.
			Assert.Equal(2, Process.GetProcessesByName("pl_busy").Length);
			Assert.Equal(1, busyBelow());
			// The unchecked row and the row whose owner nobody has leave Normal priority; the
			// current user as owner matches.
			Assert.Equal(ProcessPriorityClass.Normal, Priority(off));
			Assert.Equal(ProcessPriorityClass.Normal, Priority(other));
			Assert.Equal(ProcessPriorityClass.BelowNormal, Priority(owner));

			start.PerformClick();
			Assert.Equal("Start", start.Text);
			Assert.False(Grid(form).ReadOnly);
			Assert.EndsWith(" : [log]Stop Monitoring.", Status(form));
			// Start again at once, while the stopped run is still ending
			start.PerformClick();
			Assert.Equal("Stop", start.Text);
			// pl_again starts only after the restart, so only the new run can end it.
			Process again = Child("pl_again", "/bin/sleep", "300");
			Pump(5000, () => again.HasExited);
			Assert.True(again.HasExited);
			// Stops monitoring before Dispose kills the helpers.
			start.PerformClick();
		}
	}
}
