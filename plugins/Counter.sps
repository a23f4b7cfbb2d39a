// A sample plugin: Init hooks the Play Form's hook-able button, Run changes the playground.
namespace ScripterEngine.Plugins
{
	using System;
	using System.Windows.Forms;

	public class Counter : ScripterEngine.IPluginTemplate
	{
		private frmPlay form;

		public bool Init(frmPlay f)
		{
			form = f;
			form.cmdHookable.Click += new EventHandler(this.cmdHookable_Click);
			return true;
		}

		public bool Run()
		{
			form.playfield.i++;
			form.playfield.s = "Run " + form.playfield.i.ToString();
			return true;
		}

		private void cmdHookable_Click(object sender, EventArgs e)
		{
			form.playfield.s = "Hooked";
			form.refreshList();
		}
	}
}
