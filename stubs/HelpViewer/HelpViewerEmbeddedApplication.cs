// Stand-in for the installed help viewer's embedded component (B3.HelpViewerKit.dll), a host program
// that can't be had here. It reads no help file: a plain window shows what it is handed.
using System.Drawing;
using System.Windows.Forms;

namespace B3.HelpViewerKit
{
	public class HelpViewerEmbeddedApplication : IEmbeddedHelpSystem
	{
		private Form mWindow;
		private Label mLabel;
		private string mHelpSystemFile;

		public bool EnableDynamicHelp { get; set; }
		public bool EnableF1Help { get; set; }
		public Control DynamicHelpPanel { get; set; }
		public Control SearchPanel { get; set; }

		public void Startup ()
		{
			mWindow = new Form ();
			mLabel = new Label () { Dock = DockStyle.Fill };
			mWindow.Controls.Add (mLabel);
		}

		public void Load (string helpsystemFile, string title, Icon icon)
		{
			mHelpSystemFile = helpsystemFile;
			mLabel.Text = helpsystemFile;
			mWindow.Text = title;
			if (icon != null) {
				mWindow.Icon = icon;
			}
		}

		public void ShowHelp () { mWindow.Show (); }

		public void ShowTopic (string cshid) { LoadTopic (cshid); ShowHelp (); }

		public void LoadTopic (string cshid) { mLabel.Text = mHelpSystemFile + "\nTopic: " + cshid; }

		public void Search (string searchString) { Search (searchString, null); }

		public void Search (string searchString, string cshid)
		{
			mLabel.Text = mHelpSystemFile + "\nSearch: " + searchString + (cshid == null ? "" : " in " + cshid);
			ShowHelp ();
		}

		public void EmbeddedSearch (string searchString)
		{
			if (SearchPanel != null) {
				SearchPanel.Text = "Search: " + searchString;
			}
		}

		public void EnableHelpButton (Form form)
		{
			form.HelpButton = true;
			// F1 and the help button both raise HelpRequested.
			form.HelpRequested += (sender, e) => {
				var provider = form as ICSHIDProvider;
				if (provider != null) {
					ShowTopic (provider.HelpSystemCSHID);
				}
				e.Handled = true;
			};
		}
	}
}
