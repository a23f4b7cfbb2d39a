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
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;

	#region miscellaneous system classes
	// Simple structure to hold static variables
	public struct Global
	{
		/// <summary>
		/// An empty value means the folder is not resolved yet. The first read of path fills it,
		/// and later reads return the cached value.
		/// </summary>
		static private string _path = string.Empty;
		static public string path
		{
			get
			{
				if(_path == string.Empty)
				{
					// Relative names resolve against the current working directory, so "plugins"
					// is tried there first and then two levels up.
					DirectoryInfo di = new DirectoryInfo("plugins");
					if(!di.Exists)
					{
						di = new DirectoryInfo("..\\..\\plugins");
						if (!di.Exists)
							throw new Exception("Could not find the plugin folder!");
					}
					_path = di.FullName;
					// Callers join this path and a file name by plain concatenation, so the
					// trailing backslash is required.
					if(!_path.EndsWith("\\"))
						_path += "\\";
				}
				return _path;
			}
		}
	}

	// A plugin is a C# .sps source file that can be compiled into
	// a .spc library.
	public class Plugin
	{
		public string source;
		public string compiled;

		public Plugin(string s, string c)
		{
			source = s;
			compiled = c;
		}

		/// <summary>
		/// True only when a library is named, the source exists and the source was last written
		/// before the library. For example, saving the source after its last build makes this
		/// false, and the list shows "!".
		/// </summary>
		public bool Updated
		{
			get
			{
				if(compiled == string.Empty)
					return false;
				FileInfo sf = new FileInfo(Global.path + source);
				FileInfo cf = new FileInfo(Global.path + compiled);
				return Updatable && sf.LastWriteTime < cf.LastWriteTime;
			}
		}
		
		/// <summary>
		/// False for compiled-only entries, whose source is empty, and for sources deleted since
		/// the list was read.
		/// </summary>
		public bool Updatable
		{
			get
			{
				return source != string.Empty && (new FileInfo(Global.path + source)).Exists;
			}
		}
	}

	public class PluginFactory
	{
		public static IPluginTemplate Create(Plugin p)
		{
			// Drops the four-character ".sps" extension, so "Foo.sps" loads type
			// ScripterEngine.Plugins.Foo from the library. A class with another name or namespace
			// is not found.
			string shortname = p.source.Substring(0, p.source.Length - 4);

			// The "as" cast yields null when the loaded type does not implement IPluginTemplate.
			return Activator.CreateInstanceFrom(Global.path + p.compiled, "ScripterEngine.Plugins." + shortname).Unwrap() as IPluginTemplate;
		}
	}
	#endregion

	#region forms
	public class frmPlay : System.Windows.Forms.Form
	{
		/// <summary>
		/// The plugin this form drives. It is set once, by the constructor.
		/// </summary>
		protected internal IPluginTemplate plugin;
		/// <summary>
		/// Sample values that a plugin can read and change through the public playfield field.
		/// refreshList shows their current state.
		/// </summary>
		public class Playfield
		{
			public string s = "Test String";
			public int i = 100;
			public long l = 200;
			public decimal d = 14325234.3242324m;
		}
		public Playfield playfield = new Playfield();
		private System.Windows.Forms.Button cmdRun;
		private System.Windows.Forms.Button cmdRefresh;
		private System.Windows.Forms.ListBox lstVariables;
		/// <summary>
		/// This button is public and has no handler here, so a plugin can attach its own Click
		/// handler during Init.
		/// </summary>
		public System.Windows.Forms.Button cmdHookable;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public frmPlay(IPluginTemplate p)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			plugin = p;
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
			this.cmdRun = new System.Windows.Forms.Button();
			this.cmdRefresh = new System.Windows.Forms.Button();
			this.lstVariables = new System.Windows.Forms.ListBox();
			this.cmdHookable = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// cmdRun
			// 
			this.cmdRun.Location = new System.Drawing.Point(0, 0);
			this.cmdRun.Name = "cmdRun";
			this.cmdRun.Size = new System.Drawing.Size(112, 23);
			this.cmdRun.TabIndex = 0;
			this.cmdRun.Text = "Run (method)";
			this.cmdRun.Click += new System.EventHandler(this.cmdRun_Click);
			// 
			// cmdRefresh
			// 
			this.cmdRefresh.Location = new System.Drawing.Point(0, 24);
			this.cmdRefresh.Name = "cmdRefresh";
			this.cmdRefresh.Size = new System.Drawing.Size(112, 23);
			this.cmdRefresh.TabIndex = 0;
			this.cmdRefresh.Text = "Refresh playground";
			this.cmdRefresh.Click += new System.EventHandler(this.cmdRefresh_Click);
			// 
			// lstVariables
			// 
			this.lstVariables.Location = new System.Drawing.Point(120, 16);
			this.lstVariables.Name = "lstVariables";
			this.lstVariables.Size = new System.Drawing.Size(168, 212);
			this.lstVariables.TabIndex = 1;
			// 
			// cmdHookable
			// 
			this.cmdHookable.Location = new System.Drawing.Point(0, 56);
			this.cmdHookable.Name = "cmdHookable";
			this.cmdHookable.Size = new System.Drawing.Size(112, 23);
			this.cmdHookable.TabIndex = 0;
			this.cmdHookable.Text = "Hook-able button";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(120, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(168, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "The playground:";
			// 
			// frmPlay
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(288, 231);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lstVariables);
			this.Controls.Add(this.cmdRun);
			this.Controls.Add(this.cmdRefresh);
			this.Controls.Add(this.cmdHookable);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "frmPlay";
			this.Text = "Play Form";
			this.Load += new System.EventHandler(this.frmPlay_Load);
			this.ResumeLayout(false);
		}
		#endregion

		public void refreshList()
		{
			lstVariables.Items.Clear();
			lstVariables.Items.Add("s='" + playfield.s + "'");
			lstVariables.Items.Add("i=" + playfield.i.ToString());
			lstVariables.Items.Add("l=" + playfield.l.ToString());
			lstVariables.Items.Add("d=" + playfield.d.ToString());
		}

		private void cmdRefresh_Click(object sender, System.EventArgs e)
		{
			refreshList();
		}

		private void cmdRun_Click(object sender, System.EventArgs e)
		{
			// The list is redrawn after Run so that changes the plugin made to playfield become
			// visible.
			plugin.Run();
			refreshList();
		}

		private void frmPlay_Load(object sender, System.EventArgs e)
		{
			refreshList();
		}
	}
	#endregion

	#region Interface
	public interface IPluginTemplate
	{
		/// <summary>
		/// Receives the play form before it is shown. The shown caller ignores the returned value.
		/// </summary>
		bool Init(frmPlay f);
		/// <summary>
		/// Called each time the Run button is clicked. The returned value is ignored.
		/// </summary>
		bool Run();
	}
	#endregion
}
