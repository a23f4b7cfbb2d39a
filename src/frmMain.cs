/********************************************************
* ui.cs is the GUI for compiling the plugins
* it compiles plugins in the form of a C# source files into DLL's and lets you execute them
* DIRECTORY NAMES MUST END WITH A \ !!!!!!!!!!!!
* Best viewed with Courier New 8-9
*******************************************************/

namespace ScripterEngine
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.CodeDom.Compiler;
	using System.IO;
	using Microsoft.CSharp;

	public class frmMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Items are added in the same order as the entries in plugins, so a selected index here
		/// also indexes plugins.
		/// </summary>
		private System.Windows.Forms.ListBox lstPlugins;
		private System.Windows.Forms.Label lblPlugins;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Holds Plugin objects. refreshPluginList rebuilds it from scratch, so a Plugin held
		/// elsewhere is no longer in this list after a refresh.
		/// </summary>
		public ArrayList plugins = new ArrayList();

		public frmMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lstPlugins = new System.Windows.Forms.ListBox();
			this.lblPlugins = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lstPlugins
			// 
			this.lstPlugins.Location = new System.Drawing.Point(0, 16);
			this.lstPlugins.Name = "lstPlugins";
			this.lstPlugins.Size = new System.Drawing.Size(152, 251);
			this.lstPlugins.TabIndex = 0;
			this.lstPlugins.DoubleClick += new System.EventHandler(this.lstPlugins_DoubleClick);
			// 
			// lblPlugins
			// 
			this.lblPlugins.Location = new System.Drawing.Point(0, 0);
			this.lblPlugins.Name = "lblPlugins";
			this.lblPlugins.Size = new System.Drawing.Size(152, 16);
			this.lblPlugins.TabIndex = 1;
			this.lblPlugins.Text = "Plugins:";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(152, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(144, 40);
			this.label1.TabIndex = 2;
			this.label1.Text = "Double-click on a plugin from the list to build (if necessary) and then run it";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(152, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(144, 88);
			this.label2.TabIndex = 2;
			this.label2.Text = "The sps (Scripter Plugin Source) denotes a plain C# source (to open, use a texteditor or even VS.NET), while the spc (Scripter Plugin Compiled) denotes a Library (DLL)";
			this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(152, 144);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(144, 112);
			this.label3.TabIndex = 2;
			this.label3.Text = "The plugin MUST implement the ScripterEngine.IPluginTemplate interface and must have the same name as the file\'s name. Init is called at startup and Run is called when the Run command button is pushed in frmPlay.";
			this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// frmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(296, 269);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lblPlugins);
			this.Controls.Add(this.lstPlugins);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label3);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "frmMain";
			this.Text = "Compiler UI";
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new frmMain());
		}

		private void frmMain_Load(object sender, System.EventArgs e)
		{
			refreshPluginList();
		}

		public void refreshPluginList()
		{
			// Both collections are cleared and refilled together so their indexes stay aligned.
			plugins.Clear();
			this.lstPlugins.Items.Clear();
			DirectoryInfo path;

			path = new DirectoryInfo(Global.path);
			if (!path.Exists)
				return;

			foreach (FileInfo fi in path.GetFiles("*.sps"))
			{
				plugins.Add(new Plugin(fi.Name, ""));
			}
			foreach (FileInfo fi in path.GetFiles("*.spc"))
			{
				// Maps a compiled name back to its source name by swapping the last letter, e.g.
				// "Foo.spc" becomes "Foo.sps", so it can be paired with an entry added by the loop
				// above.
				string s = fi.Name.Substring(0, fi.Name.Length - 1) + "s";
				bool found = false;
				foreach(Plugin p in plugins)
					if (p.source == s)
					{
						found = true;
						p.compiled = fi.Name;
						break;
					}
				// A library with no matching source becomes a compiled-only entry. Updatable is
				// false for it, so it is listed but can be neither built nor run.
				if(!found)
					plugins.Add(new Plugin("", fi.Name));
			}
			// A leading "!" marks entries whose library is missing or older than its source.
			foreach(Plugin p in plugins)
				this.lstPlugins.Items.Add((p.Updated ? "" : "!") + "s: " + p.source + ", c: " + p.compiled);
		}

		public bool Build(Plugin p)
		{
			StreamReader r = new StreamReader(Global.path + p.source);
			string s = r.ReadToEnd();
			r.Close();

			CSharpCodeProvider ccp = new CSharpCodeProvider();
			ICodeCompiler c = ccp.CreateCompiler();
			string cpath;
			// The output path is the source path with its last letter changed to "c", the same
			// pairing rule refreshPluginList uses.
			cpath = Global.path + p.source.Substring(0, p.source.Length - 1) + "c";

			CompilerParameters cpar = new CompilerParameters();
			cpar.GenerateExecutable = false;
			cpar.GenerateInMemory = true;
			cpar.OutputAssembly = cpath;
			// Referencing the running executable lets plugin source use IPluginTemplate, frmPlay
			// and the other types of this program.
			cpar.ReferencedAssemblies.Add(Application.ExecutablePath);
			cpar.ReferencedAssemblies.Add("System.dll");
			cpar.ReferencedAssemblies.Add("System.Windows.Forms.dll");

			CompilerResults cr = c.CompileAssemblyFromSource(cpar, s);
			// Warnings are ignored. The first real error is shown and the build is reported as
			// failed.
			foreach(CompilerError ce in cr.Errors)
				if (!ce.IsWarning)
				{
					MessageBox.Show(this,
						"Build error #1:\n" + ce.ErrorText + " (" + ce.ErrorNumber + ")\nLine:" + ce.Line.ToString(),
						"Scripter", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
			// p.compiled is set before the refresh. The refresh replaces every entry in plugins,
			// so the caller keeps using its own p.
			p.compiled = p.source.Substring(0, p.source.Length - 1) + "c";
			refreshPluginList();
			return true;
		}

		public void Run(Plugin p)
		{
			// Compiled-only, unbuilt and stale plugins are refused here.
			if (!p.Updated)
				throw new Exception("plugin commanded to run not compiled!");

			IPluginTemplate it = PluginFactory.Create(p);
			frmPlay f = new frmPlay(it);
			// Init runs before Show, so a plugin can hook controls such as cmdHookable before the
			// form appears.
			it.Init(f);
			f.Show();
		}

		private void lstPlugins_DoubleClick(object s, EventArgs e)
		{
			ListBox lb = s as ListBox;
			int i = lb.SelectedIndex;
			if (i < 0)
				return;
			Plugin p = plugins[i] as Plugin;
			// A stale or unbuilt plugin that has a source file is offered a build. After the
			// build, Updated is checked again against the file timestamps.
			if (!p.Updated && p.Updatable)
			{
				if (MessageBox.Show(this, "The file is not built. Build it now?", "Scripter", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
					return;
				if (!Build(p) || !p.Updated)
				{
					MessageBox.Show(this, "There was an error building the file!", "Scripter", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
			}
			else if(!p.Updatable)
			{
				// Reached when the source file is missing, for example for a compiled-only entry.
				MessageBox.Show(this, "Cannot build the file!", "Scripter", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// At this point the plugin was either already current or has just been built.
			Run(p);
		}
	}
}
