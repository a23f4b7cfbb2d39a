/********************************************************
* Runs the tests of the three jobs: listing, building and running plugins
* Works in a fresh temporary folder holding a plugins folder
*******************************************************/

namespace ScripterEngine.Tests
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Windows.Forms;

	/// <summary>
	/// Runs three tests in order against frmMain, Plugin and frmPlay, inside a new temporary folder
	/// whose plugins subfolder holds a copy of Counter.sps. Test runs each one, counts the result
	/// and prints any failure, while Check throws to fail the current test. The order matters,
	/// because RunsPlugin loads the Counter.spc that BuildsPlugin writes. Main returns 0 only when
	/// no test failed.
	/// </summary>
	public class Program
	{
		static int passed = 0, failed = 0;
		/// <summary>
		/// The plugins folder, set by Main before any test runs; Write and the file checks use it.
		/// </summary>
		static string dir;

		[STAThread]
		static int Main()
		{
			// Counter.sps must sit beside the test executable, or File.Copy below throws before
			// any test runs.
			string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Counter.sps");
			// A GUID in "N" form gives each run its own folder.
			string root = Path.Combine(Path.GetTempPath(), "ScripterEngine.Tests." + Guid.NewGuid().ToString("N"));
			dir = Path.Combine(root, "plugins");
			Directory.CreateDirectory(dir);
			// Global.path is read once and cached, so the folder is set before its first use.
			Environment.CurrentDirectory = root;
			File.Copy(shipped, Path.Combine(dir, "Counter.sps"));

			Test("listing marks each kind of plugin", ListsPlugins);
			Test("building a plugin writes its library", BuildsPlugin);
			Test("running a plugin opens the Play Form", RunsPlugin);

			// Reached even after failures, since Test catches every exception.
			Directory.Delete(root, true);
			Console.WriteLine(passed + " passed, " + failed + " failed");
			return failed == 0 ? 0 : 1;
		}

		/// <summary>
		/// A failing test does not stop the tests after it.
		/// </summary>
		static void Test(string name, Action test)
		{
			try
			{
				test();
				passed++;
			}
			catch (Exception e)
			{
				failed++;
				Console.WriteLine("FAIL " + name + ": " + e.Message);
			}
		}

		static void Check(bool ok, string what)
		{
			if (!ok)
				throw new Exception(what);
		}

		/// <summary>
		/// Writes an empty file and sets its write time, which is what the listing compares.
		/// </summary>
		static void Write(string name, DateTime time)
		{
			string file = Path.Combine(dir, name);
			File.WriteAllText(file, "");
			File.SetLastWriteTime(file, time);
		}

		/// <summary>
		/// Gives null when the named control is not a ListBox.
		/// </summary>
		static ListBox Find(Form f, string name)
		{
			return f.Controls[name] as ListBox;
		}

		static void ListsPlugins()
		{
			// Fresh's library is an hour newer than its source, so it is unmarked. Stale's library
			// is an hour older than its source, so it gets a "!".
			DateTime now = DateTime.Now;
			Write("Fresh.sps", now.AddHours(-2));
			Write("Fresh.spc", now.AddHours(-1));
			Write("Stale.sps", now.AddHours(-1));
			Write("Stale.spc", now.AddHours(-2));
			Write("Source.sps", now);
			Write("Library.spc", now);
			frmMain m = new frmMain();
			m.refreshPluginList();
			ListBox lst = Find(m, "lstPlugins");
			ArrayList items = new ArrayList(lst.Items);
			// Each entry is "s: source, c: compiled" with a "!" prefix when not Updated, and a
			// missing side is left empty.
			Check(items.Contains("s: Fresh.sps, c: Fresh.spc"), "a built plugin is listed without a mark");
			Check(items.Contains("!s: Stale.sps, c: Stale.spc"), "a library older than its source is marked");
			Check(items.Contains("!s: Source.sps, c: "), "a source with no library is marked");
			Check(items.Contains("!s: , c: Library.spc"), "a library with no source is marked");
			Check(items.Count == m.plugins.Count, "the list and the plugins differ in length");
			// Entry i must describe plugins[i], so the list and the collection stay in the same
			// order.
			for (int i = 0; i < items.Count; i++)
			{
				Plugin p = (Plugin)m.plugins[i];
				Check((string)items[i] == (p.Updated ? "" : "!") + "s: " + p.source + ", c: " + p.compiled, "entry " + i + " is not plugins[" + i + "]");
			}
			foreach (string name in new string[] { "Fresh.sps", "Fresh.spc", "Stale.sps", "Stale.spc", "Source.sps", "Library.spc" })
				File.Delete(Path.Combine(dir, name));
			m.Dispose();
		}

		static void BuildsPlugin()
		{
			// Backdating the source by an hour makes the library written next newer than it.
			File.SetLastWriteTime(Path.Combine(dir, "Counter.sps"), DateTime.Now.AddHours(-1));
			frmMain m = new frmMain();
			Plugin p = new Plugin("Counter.sps", "");
			Check(!p.Updated, "a plugin with no library is Updated");
			Check(m.Build(p), "Build returned false");
			Check(File.Exists(Path.Combine(dir, "Counter.spc")), "no library was written");
			Check(p.Updated, "the built plugin is not Updated");
			m.Dispose();
		}

		static void RunsPlugin()
		{
			frmMain m = new frmMain();
			bool thrown = false;
			try
			{
				// A plugin with no library must throw.
				m.Run(new Plugin("Missing.sps", ""));
			}
			catch (Exception)
			{
				thrown = true;
			}
			Check(thrown, "running a plugin not built did not throw");

			m.Run(new Plugin("Counter.sps", "Counter.spc"));
			frmPlay f = null;
			// Run returns no form, so the Play Form is searched for among the open forms.
			foreach (Form open in Application.OpenForms)
				if (open is frmPlay)
					f = (frmPlay)open;
			Check(f != null, "no Play Form is open");
			// Lets pending messages draw the list before it is read.
			Application.DoEvents();
			ListBox lst = Find(f, "lstVariables");
			Check((string)lst.Items[1] == "i=100", "the playground is not drawn at start");
			((Button)f.Controls["cmdRun"]).PerformClick();
			Check((string)lst.Items[0] == "s='Run 101'" && (string)lst.Items[1] == "i=101", "Run did not change the playground");
			// Setting the field directly shows that Refresh redraws from the current state.
			f.playfield.i = 7;
			((Button)f.Controls["cmdRefresh"]).PerformClick();
			Check((string)lst.Items[1] == "i=7", "Refresh playground did not redraw the playground");
			f.cmdHookable.PerformClick();
			Check((string)lst.Items[0] == "s='Hooked'", "the hook-able button did not fire the plugin's hook");
			f.Close();
			m.Dispose();
		}
	}
}
