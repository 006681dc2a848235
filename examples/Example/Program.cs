using System;
using System.Windows.Forms;
using TorbeTra.HelpViewerEmbeddedClient;

/// <summary>
/// Embeds the help file given as the argument and opens it on the main form's topic.
/// </summary>
static class Program
{
	[STAThread]
	static int Main (string[] args)
	{
		var client = new HelpViewerEmbeddedClient ("Example Help");
		try {
			client.Load (args.Length > 0 ? args[0] : "");
		} catch (Exception e) {
			Console.WriteLine (e.Message);
			return 1;
		}
		var form = new MainForm ();
		var help = client.HelpSystem;
		help.EnableF1Help = true;
		help.EnableHelpButton (form);
		help.ShowTopic (form.HelpSystemCSHID);
		Application.Run (form);
		return 0;
	}
}

/// <summary>
/// Press F1 here to show its topic again.
/// </summary>
class MainForm : Form, ICSHIDProvider
{
	public MainForm () { Text = "Example: press F1 for help"; }
	public string HelpSystemCSHID { get { return "Example_MainForm"; } }
}
